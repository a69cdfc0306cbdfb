/*
 * Shows a diagnostic text block covering build, platform, network, GameSparks and Unity analytics
 * state. Each refresh draws the text at once, with "..." in place of the IP address, and starts a
 * coroutine that fetches the address from a web page. The coroutine then redraws the whole text
 * with the parsed address or with "Error". Only one fetch runs at a time, and moving the panel out
 * stops it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.Networking;


public sealed class CloudDetailsPanel : MonoBehaviour
{
    public Text DetailsText;

    /// <summary>
    /// Handle to the running fetch, so that a new refresh or moving the panel out can stop it.
    /// </summary>
    private Coroutine getIpAddressCoroutine;

    public CloudDetailsPanel()
    {
        // Empty
    }
    
    static public void ShowCloudDetailsPanel()
    {
        MenuController.showUI("CloudDetailsPanel");
    }

    public void panelWillMoveIn()
    {
        RefreshDisplay();
    }

    public void panelWillMoveOut()
    {
        // Stops any pending fetch so that it cannot write into the panel after the panel leaves.
        if (getIpAddressCoroutine != null)
        {
            StopCoroutine(getIpAddressCoroutine);
            getIpAddressCoroutine = null;
        }
    }

    public void RefreshButtonWasPressed()
    {
        RefreshDisplay();
    }

    /// <summary>
    /// A null or empty address starts a new fetch. A non-empty address comes back from the
    /// coroutine and only redraws, so the fetch does not restart itself.
    /// </summary>
    private void RefreshDisplay(string ipAddress = null)
    {
        if (string.IsNullOrEmpty(ipAddress))
        {
            if (getIpAddressCoroutine != null)
            {
                // Stops the earlier fetch before starting another, so only the newest result is
                // shown.
                StopCoroutine(getIpAddressCoroutine);
            }

            getIpAddressCoroutine = StartCoroutine(GetIpAddress());
            ipAddress = "...";
        }

        string displayString = string.Empty;

        displayString = string.Format("Bundle Version: {0}", EnvironmentController.stringForKey("bundleversion"));
        displayString += string.Format("\nPlatform: {0}", Application.platform);
        displayString += string.Format("\nMarketplace: {0}", EnvironmentController.marketplace());
        displayString += string.Format("\nIP Address: {0}", ipAddress);
        displayString += string.Format("\nIs In China: {0}", EnvironmentController.isInChina());
        displayString += string.Format("\nCloudTime Is Ready: {0}", CloudTime.IsReady());

        displayString += string.Format("\nGameSparks Enabled: {0}", GameSparksController.IsGameSparksEnabled());
        displayString += string.Format("\nGameSparks Available: {0}", GameSparksController.IsGameSparksAvailable());
        displayString += string.Format("\nGameSparks Logged In: {0}", GameSparksController.IsLoggedIn());
        displayString += string.Format("\nGameSparks Last Login Type: {0}", GameSparksController.LastLoginAuthenticationType);
        displayString += string.Format("\nGameSparks User Id: {0}", GameSparksController.MyUserId);

        displayString += string.Format("\nUnity Analytics Enabled: {0}", Analytics.enabled);
        // A negative lastResult means there is no result yet and prints N/A; otherwise the number
        // is shown as an AnalyticsResult name.
        if (UnityAnalyticsProvider.lastResult < 0)
        {
            displayString += "\nUnity Analytics Last Result: N/A";
        }
        else
        {
            displayString += string.Format("\nUnity Analytics Last Result: {0}", (AnalyticsResult)UnityAnalyticsProvider.lastResult);
        }

        displayString += string.Format("\nUnity Performance Reporting Enabled: {0}", PerformanceReporting.enabled);
        displayString += string.Format("\nUnity Remote Settings Working: {0}", EnvironmentController.boolForKey("IsRemoteSettingsWorking", false));


        DetailsText.text = displayString;
    }

    private IEnumerator GetIpAddress()
    {
        using (UnityWebRequest www = UnityWebRequest.Get("http://checkip.dyndns.org"))
        {
            yield return www.SendWebRequest();

            // A network or HTTP failure shows "Error" in place of the address.
            if (www.isNetworkError || www.isHttpError)
            {
                RefreshDisplay("Error");
            }
            else
            {
                string response = www.downloadHandler.text;
                // Takes the text after the first colon, drops its single leading space, and cuts
                // it at the next '<'. Example: "Current IP Address: X</body>" gives "X".
                if (response.Contains("Current IP Address: "))
                {
                    string[] serverArray = response.Split(':');
                    string pageWithSpace = serverArray[1].Substring(1);
                    string[] lowestarray = pageWithSpace.Split('<');
                    string pageAddress = lowestarray[0];
                    RefreshDisplay(pageAddress);
                }
                else
                {
                    RefreshDisplay("Error");
                }
            }
        }
    }
}
