/*
 * Pauses gameplay and shows local and cloud save summaries. Keeping the local save unpauses and
 * hides the panel, while choosing the cloud save asks the game state controller to switch.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class CloudSavePanel : MonoBehaviour 
{
	[Header("Local Save UI")]
	public Text LocalSaveTitle;
	public Text LocalSaveHighScore;
	public Text LocalSaveTime;

	[Header("Cloud Save UI")]
	public Text CloudSaveTitle;
	public Text CloudSaveHighScore;
	public Text CloudSaveTime;

    public void panelWillMoveIn()
    {
        SingletonMono<PlaytimeOverseer>.instance.pauseGamePlay(true);

        // When the sfg flag is false, the local title and time are hidden and the score line shows
        // cloud_save_new instead.
        if (GameStateController.playerBoolForKey("sfg", false) == true)
        {
            LocalSaveTitle.gameObject.SetActive(true);
            LocalSaveTitle.text = LocalizationController.stringForKey("cloud_save_local");

            LocalSaveHighScore.gameObject.SetActive(true);
            // The <1> token is replaced by the highest completed level. The argument false selects
            // local data and true selects cloud data.
            LocalSaveHighScore.text = LocalizationController.stringForKey("cloud_save_highest_level").Replace("<1>", GameStateController.instance.getHighestLevelCompleted(false).ToString());

            LocalSaveTime.gameObject.SetActive(true);
            LocalSaveTime.text = GameStateController.instance.localLastSaveTime();
        }
        else
        {
            LocalSaveTitle.gameObject.SetActive(false);

            LocalSaveHighScore.gameObject.SetActive(true);
            LocalSaveHighScore.text = LocalizationController.stringForKey("cloud_save_new");

            LocalSaveTime.gameObject.SetActive(false);
        }
        
        CloudSaveTitle.text = LocalizationController.stringForKey("cloud_save_cloud");
        CloudSaveHighScore.text = LocalizationController.stringForKey("cloud_save_highest_level").Replace("<1>", GameStateController.instance.getHighestLevelCompleted(true).ToString());
        CloudSaveTime.text = GameStateController.instance.cloudLastSaveTime();
    }

	public void localSaveWasPressed()
	{
        SingletonMono<PlaytimeOverseer>.instance.pauseGamePlay(false);
        BottomBar.enableBottomButtons (true);

        MenuController.hideUI("SaveGamePanel");
	}

    public void cloudSaveWasPressed()
    {
        // Unlike localSaveWasPressed, this neither unpauses gameplay nor hides the panel.
        GameStateController.instance.switchToCloudSave();
    }
}
