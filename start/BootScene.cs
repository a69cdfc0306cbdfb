using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The boot scene's objects, as the Unity player would load them: made inactive, their fields set, then activated (Awake, OnEnable).
public static class BootScene
{
	static readonly List<GameObject> made = new List<GameObject>();

	public static Bootstrapper build()
	{
		made.Clear();
		make("AnimationHelper").AddComponent<AnimationHelper>();
		make("ApplicationPauseController").AddComponent<ApplicationPauseController>();

		ObjectFactory factory = make("ObjectFactory").AddComponent<ObjectFactory>();
		factory.listOfPrefabs = new List<GameObject>();

		buildBootUI();

		Bootstrapper bootstrapper = make("Bootstrapper").AddComponent<Bootstrapper>();
		Transform booters = bootstrapper.transform;
		bootstrapper.booters.Add(make("FontBooter", booters).AddComponent<FontBooter>());
		bootstrapper.booters.Add(make("ObjectFactoryBooter", booters).AddComponent<ObjectFactoryBooter>());

		foreach (GameObject go in made)
		{
			go.SetActive(true);
		}
		return bootstrapper;
	}

	static void buildBootUI()
	{
		GameObject root = make("BootUI", null, true);
		root.AddComponent<Canvas>();
		GameObject panelObject = make("BootLoadingPanel", root.transform, true);
		CanvasScaler scaler = panelObject.AddComponent<CanvasScaler>();
		scaler.referenceResolution = new Vector2(1080f, 1920f);
		SimpleAnimator fade = panelObject.AddComponent<SimpleAnimator>();
		fade.duration = 0.5f;
		SimpleAnimationCanvasGroupAlpha fadeAlpha = panelObject.AddComponent<SimpleAnimationCanvasGroupAlpha>();
		fadeAlpha.canvasGroup = root.AddComponent<CanvasGroup>();
		fadeAlpha.alpha = AnimationCurve.Linear(0f, 1f, 0.5f, 0f);

		BootLoadingPanel panel = panelObject.AddComponent<BootLoadingPanel>();
		panel.fadeAnimation = fade;
		panel.rootUIObjectToDestroy = root;
		panel.zipperTop = rect("ZipperTop", panelObject.transform);
		panel.zipperBottom = rect("ZipperBottom", panelObject.transform);
		panel.zipperMask = rect("ZipperMask", panelObject.transform);
		panel.companyLogos = rect("CompanyLogos", panel.zipperMask);
		panel.hipsterParent = rect("HipsterLogo", panel.companyLogos);
		panel.mightyParent = rect("MightyLogo", panel.companyLogos);
		panel.hipsterTargetRotation = new Vector3(0f, 0f, -10f);
		panel.mightyTargetRotation = new Vector3(0f, 0f, 10f);
		panel.rotationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		panel.logoAnimations = new[] { make("PiffleLogo", panel.companyLogos, true).AddComponent<Animator>() };
	}

	static RectTransform rect(string name, Transform parent)
	{
		return (RectTransform)make(name, parent, true).transform;
	}

	static GameObject make(string name, Transform parent = null, bool isUI = false)
	{
		GameObject go = isUI ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		go.SetActive(false);
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		made.Add(go);
		return go;
	}
}
