/*
 * Places a map marker over the button of the highest unlocked level and animates it there when
 * that level changes. lastLevelButton is where the avatar last stood and highestLevelButton is its
 * goal. A travel lerps between their world positions over 1.8 seconds, and LateUpdate applies the
 * resulting UI position each frame. The avatar reacts to map-section notifications and posts its
 * own notifications when it stops, moves or celebrates.
 */
using UnityEngine;

public sealed class MapAvatar : MonoBehaviour
{
	public Transform avatar;

	public SimpleAnimator popper;

	private Vector3 destinationPosition;

	private GameObject lastLevelButton;

	private GameObject highestLevelButton;

	private bool isTravelling;

	/// <summary>
	/// -1 means no level has been recorded yet. Awake keeps it at -1 only when the current level is
	/// level 1.
	/// </summary>
	private int lastLevelId = -1;

	private Transform targetTransform;

	public static bool isMapLevelButton(GameObject button)
	{
		return button.GetComponent<LevelButton>() != null;
	}

	private void Awake()
	{
		LevelMeta levelMeta = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
		if (levelMeta == null || levelMeta.levelNumber != 1)
		{
			lastLevelId = SingletonMono<LevelController>.instance.highestLevelUnlocked();
		}
		avatar.gameObject.SetActive(false);
		NotificationServer.instance.addObserver(base.gameObject, "MapSectionsUpdated", MapSectionsUpdated);
		NotificationServer.instance.addObserver(base.gameObject, "MapSectionsReloaded", MapSectionsReloaded);
	}

	private void OnEnable()
	{
		if (lastLevelButton != null)
		{
			NotificationServer.instance.postNotification("AvatarAtLevelButton", lastLevelButton);
		}
	}

	private void OnDestroy()
	{
		NotificationServer.instance.removeObserver(base.gameObject, "MapSectionsUpdated");
		NotificationServer.instance.removeObserver(base.gameObject, "MapSectionsReloaded");
	}

	private void OnDisable()
	{
		// Stopping the travel coroutine partway would leave the avatar between buttons, so its
		// state jumps to the destination instead.
		if (isTravelling)
		{
			StopAllCoroutines();
			lastLevelButton = highestLevelButton;
			isTravelling = false;
		}
	}

	private void LateUpdate()
	{
		if (!avatar.gameObject.activeSelf)
		{
			return;
		}
		if (targetTransform == null)
		{
			destinationPosition = Vector3.zero;
		}
		else if (!isTravelling)
		{
			destinationPosition = SingletonMono<MenuController>.instance.uiPositionForWorldPosition(targetTransform.position, SingletonMono<MapController>.instance.mapCamera);
		}
		base.transform.position = destinationPosition;
	}

	public GameObject highLevelButton()
	{
		if (highestLevelButton == null)
		{
			UpdateHighLevelButton();
		}
		return highestLevelButton;
	}

	private void UpdateHighLevelButton()
	{
		highestLevelButton = SingletonMono<MapController>.instance.buttonForHighestUnlockedLevel();
	}

	private void MapSectionsUpdated()
	{
		int highestLevel = SingletonMono<LevelController>.instance.highestLevelUnlocked();
		// There are two early exits. If no goal button is cached and the highest level is 2,
		// nothing happens. If a goal is cached, the method goes on only while the highest unlocked
		// level still equals lastLevelId (for example 5 and 5), so a newly raised level does not
		// snap the avatar here.
		if (highestLevelButton == null && highestLevel == 2)
		{
			return;
		}
		if (highestLevelButton != null && highestLevel != lastLevelId)
		{
			return;
		}
		UpdateHighLevelButton();
		if (highestLevelButton == null)
		{
			lastLevelButton = null;
			avatar.gameObject.SetActive(false);
			return;
		}
		// This path places the avatar at the goal without travelling, and any running lerp is
		// stopped first.
		StopAllCoroutines();
		avatar.gameObject.SetActive(true);
		isTravelling = false;
		lastLevelId = highestLevel;
		lastLevelButton = highestLevelButton;
		targetTransform = highestLevelButton.transform;
		NotificationServer.instance.postNotification("MapAvatarHasStopped");
		NotificationServer.instance.postNotification("AvatarAtLevelButton", lastLevelButton);
	}

	private void MapSectionsReloaded()
	{
		StopAllCoroutines();
		// With every cached button and lastLevelId cleared, lastLevelButton is null, so the
		// following move places the avatar directly at the highest level.
		lastLevelId = -1;
		lastLevelButton = null;
		highestLevelButton = null;
		moveToHighestLevel();
	}

	public void moveToHighestLevel()
	{
		UpdateHighLevelButton();
		if (highestLevelButton == null)
		{
			lastLevelButton = null;
			avatar.gameObject.SetActive(false);
			return;
		}
		avatar.gameObject.SetActive(true);
		// With no previous button, the avatar appears at the goal, and no travel starts because
		// both buttons then match.
		if (lastLevelButton == null)
		{
			lastLevelButton = highestLevelButton;
			NotificationServer.instance.postNotification("AvatarAtLevelButton", lastLevelButton);
		}
		else
		{
			NotificationServer.instance.postNotification("MoveTowardsLevelButton", highestLevelButton);
		}
		targetTransform = highestLevelButton.transform;
		if (lastLevelButton != highestLevelButton)
		{
			isTravelling = true;
			NotificationServer.instance.postNotification("MapAvatarIsMoving");
			Vector3 uiPosition = lastLevelButton.transform.position;
			AnimationHelper.lerpMe(this, 1.8f, SingletonMono<AnimationHelper>.instance.easeInEaseOut, delegate(float lerpValue)
			{
				// Both button positions are read again on each frame, so the path still follows a
				// button that moves during the travel.
				uiPosition = Vector3.Lerp(lastLevelButton.transform.position, highestLevelButton.transform.position, lerpValue);
				destinationPosition = SingletonMono<MenuController>.instance.uiPositionForWorldPosition(uiPosition, SingletonMono<MapController>.instance.mapCamera);
			}, delegate
			{
				uiPosition = highestLevelButton.transform.position;
				destinationPosition = SingletonMono<MenuController>.instance.uiPositionForWorldPosition(uiPosition, SingletonMono<MapController>.instance.mapCamera);
				isTravelling = false;
				lastLevelButton = highestLevelButton;
				lastLevelId = SingletonMono<LevelController>.instance.highestLevelUnlocked();
				NotificationServer.instance.postNotification("AvatarAtLevelButton", lastLevelButton);
				// Arriving at a button that has no LevelButton component posts a celebration
				// instead of a stop.
				if (isMapLevelButton(highestLevelButton))
				{
					NotificationServer.instance.postNotification("MapAvatarHasStopped");
				}
				else
				{
					NotificationServer.instance.postNotification("MapAvatarCelebrating");
				}
			});
			SingletonMono<MapController>.instance.scrollToCenter(highestLevelButton, true, false);
		}
	}

	/// <summary>
	/// Places the avatar at the given level without animation or notifications. A level with no
	/// button is ignored.
	/// </summary>
	public void moveToLevel(int levelNumber)
	{
		LevelButton levelButton = SingletonMono<MapController>.instance.buttonForLevel(levelNumber);
		if (levelButton != null)
		{
			lastLevelButton = levelButton.gameObject;
			targetTransform = levelButton.transform;
			avatar.gameObject.SetActive(true);
			SingletonMono<MapController>.instance.scrollToCenter(levelButton.gameObject, false, false);
		}
	}

	public void avatarWasPressed()
	{
		GameObject highestButton = highLevelButton();
		highestButton.SendMessage("levelButtonWasPressed", SendMessageOptions.DontRequireReceiver);
	}
}
