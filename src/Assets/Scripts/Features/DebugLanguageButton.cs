/*
 * Stores one language and shows its enum name on the button label; pressing the button asks
 * LocalizationController to switch to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugLanguageButton : MonoBehaviour {
    SystemLanguage assignedLanguage;
    public Text buttonLabel;

    public void configure (SystemLanguage language) {
        assignedLanguage = language;
        buttonLabel.text = language.ToString();
    }

    public void changeLanguageButtonWasPressed () {
        LocalizationController.instance.userRequestLanguageChange(assignedLanguage);
    }
}
