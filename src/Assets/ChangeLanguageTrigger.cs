/*
 * Asks the localization controller to switch to this component's language.
 */
using UnityEngine;

public sealed class ChangeLanguageTrigger : MonoBehaviour
{
    public SystemLanguage language;

    public void changeMyLanguage()
    {
        SingletonMono<LocalizationController>.instance.userRequestLanguageChange(language);
    }
}
