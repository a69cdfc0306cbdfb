/*
 * Holds an onboarding text prompt that hides itself and reloads its configured text each time it
 * is enabled. SetActiveState shows or hides the parent and the text together.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class OnboardingPrompt : MonoBehaviour
{
    public GameObject promptContentParent;
    public Text promptText;

    public string promptContent;

    private void OnEnable()
    {
        SetActiveState(false);
        promptText.text = promptContent;
    }

    public void SetActiveState(bool isActive)
    {
        promptContentParent.SetActive(isActive);
        promptText.gameObject.SetActive(isActive);
    }
}
