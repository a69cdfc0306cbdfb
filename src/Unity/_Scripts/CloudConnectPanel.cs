/*
 * Panel whose buttons start a GameSparks connection through Facebook, Game Center or Google Play.
 * Each button passes true and a callback that ignores the result, and the static method opens the
 * panel by name through MenuController.
 */
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;


public sealed class CloudConnectPanel : MonoBehaviour
{
	public CloudConnectPanel()
	{
		// Empty
	}
	
    static public void ShowCloudConnectPanel()
    {
        MenuController.showUI("CloudConnectPanel");
    }


    //Buttons
    public void FacebookButtonWasPressed()
    {
        GameSparksController.ConnectToGameSparksWithFacebook(true, delegate (bool success)
        {
        });

    }

    public void GameCenterButtonWasPressed()
    {
        GameSparksController.ConnectToGameSparksWithGameCenter(true, delegate (bool success)
        {
        });
    }

    public void GooglePlayButtonWasPressed()
    {
        GameSparksController.ConnectToGameSparksWithGooglePlay(true, delegate (bool success)
        {
        });

    }

}
