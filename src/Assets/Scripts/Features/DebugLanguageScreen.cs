/*
 * Builds one pooled button for each debug language the first time the screen is enabled. While the
 * screen is enabled it keeps a label naming the current language, refreshing it whenever
 * LanguageDidUpdateNotification is posted; OnDisable removes that observer.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class DebugLanguageScreen : MonoBehaviour {
	public DebugLanguageButton templateButton;
	public Text currentLanguageLabel;
	TypedObjectPool<DebugLanguageButton> buttonPool;
    bool isBooted = false;

	void OnEnable () {
        if (isBooted == false) {
            bootstrap();
        }

        updateCurrentLanguageLabel();

        // The observer is keyed on gameObject so OnDisable can remove it; it is added again on
        // every enable.
        NotificationServer.instance.addObserver(gameObject, "LanguageDidUpdateNotification", () => {
            updateCurrentLanguageLabel();
        });
	}

    void OnDisable () {
        NotificationServer.instance.removeObserver(gameObject, "LanguageDidUpdateNotification");
    }

    /// <summary>
    /// Runs once per component, since isBooted is set at the end. SetAsLastSibling moves each
    /// button to the end of its parent, so the on-screen order follows the language list.
    /// </summary>
    void bootstrap () {
		List<SystemLanguage> debugLanguages = LocalizationController.instance.getDebugLanguages();

		if (buttonPool == null) {
			buttonPool = new TypedObjectPool<DebugLanguageButton>(templateButton, debugLanguages.Count);
		}

		buttonPool.reset();

		for (int languageNum = 0; languageNum < debugLanguages.Count; languageNum++) {
			DebugLanguageButton button = buttonPool.nextItem();
			button.configure(debugLanguages[languageNum]);
			button.transform.SetAsLastSibling();
		}

        isBooted = true;
	}

    void updateCurrentLanguageLabel () {
        currentLanguageLabel.text = string.Format("Current Language: {0}", LocalizationController.instance.currentLanguage);
    }
}
