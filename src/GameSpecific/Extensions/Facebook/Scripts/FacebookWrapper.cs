/*
 * Wraps the Facebook Unity SDK to log the user in, fetch the app's score list from the Graph API
 * and post the player's score. bootstrap initialises the SDK only in the editor, then tries a
 * score fetch and subscribes to app pauses and level ends; both of those call refreshFriendScores,
 * which fetches only when no fetch is running and more than 90 seconds have passed since the last
 * successful one. Results go from scoreGetCallback into parseScores, which rebuilds scoresInOrder,
 * playerScore, friendCount and the user name and ID on the singleton. State changes are broadcast
 * as "FacebookLoginDetailsHaveChanged".
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook.Unity;

public sealed class FacebookWrapper : SingletonMono<FacebookWrapper>, IPauseable
{
	/// <summary>
	/// Starting at float.MinValue makes the elapsed time in shouldReloadScore huge, so a reload is
	/// allowed until the first successful fetch.
	/// </summary>
	private float lastTimeScoreChecked = float.MinValue;

	public string userName { get; private set; }
	public string userID { get; private set; }
	public int friendCount { get; private set; }
	public static readonly List<string> facebookReadPermissions = new List<string>()
	{
		"public_profile",
		"email",
		"user_friends"
	};
	public static readonly List<string> facebookPublishPermissions = new List<string> { "publish_actions" };
	public bool loadingScores { get; private set; }
	public FacebookScore playerScore { get; private set; }

	/// <summary>
	/// Filled by parseScores in response order; sortScores reorders it in place.
	/// </summary>
	public List<FacebookScore> scoresInOrder { get; private set; } = new List<FacebookScore>();

	/// <summary>
	/// Passed to FB.Init; listeners are notified only when initialisation succeeded.
	/// </summary>
	void initCallback()
	{
		if (FB.IsInitialized)
		{
			FB.ActivateApp();
			notifyUpdate();
		}
		else
		{
			Debug.Log("Failed to Initialize the Facebook SDK");
		}
	}

	public void bootstrap()
	{
		// FB.Init is called here only in the editor; elsewhere bootstrap goes straight to the
		// score fetch, which does nothing unless FB.IsLoggedIn.
		if (Application.isEditor)
		{
			if (!FB.IsInitialized)
			{
				FB.Init(initCallback, null, null);
			}
			else
			{
				initCallback();
			}
		}

		doTheLoginThings();
		ApplicationPauseController.registerForPauses(this);

		NotificationServer.instance.addObserver(this.gameObject, "LevelDidEnd", levelEndNotification);
	}

	public static bool canShowFacebookUI()
	{

		return false;
	}

	void levelEndNotification()
	{
		refreshFriendScores();
	}

	public void prepareForPause()
	{

	}

	public void appDidReturnFromPause()
	{
		refreshFriendScores();
	}

	public static void doTheLoginThings()
	{
		tryCheckFBScore();
	}

	static void notifyUpdate()
	{
		NotificationServer.instance.postNotification("FacebookLoginDetailsHaveChanged");
	}

	public static void logout()
	{
		FB.LogOut();
		NotificationServer.instance.postNotification("FacebookLoginDetailsHaveChanged");
	}

	/// <summary>
	/// The panel is hidden before the callback runs. The callback gets true only if FB.IsLoggedIn
	/// afterwards; any other result, errors included, is logged as a cancellation and reported as
	/// false.
	/// </summary>
	public static void tryLoginWithCallback(bool showPleaseWaitPanel, Action<bool> callback)
	{
		if (showPleaseWaitPanel)
			PleaseWaitPanel.show();

		FacebookDelegate<ILoginResult> doneLogginIn = delegate (ILoginResult result)
		{
			if (showPleaseWaitPanel)
				PleaseWaitPanel.hide();

			if (FB.IsLoggedIn)
			{
				callback(true);
			}
			else
			{
				Debug.Log("User cancelled login");
				callback(false);
			}
		};

		FB.LogInWithReadPermissions(facebookReadPermissions, doneLogginIn);
	}

	/// <summary>
	/// The callback runs whatever the outcome, so callers must check permissions themselves, as
	/// tryPostScore does.
	/// </summary>
	public static void tryGetPublishPermissionsWithCallback(bool showPleaseWaitPanel, Action callback)
	{
		if (showPleaseWaitPanel)
			PleaseWaitPanel.show();

		FacebookDelegate<ILoginResult> doneLogginIn = delegate (ILoginResult result)
		{
			if (showPleaseWaitPanel)
				PleaseWaitPanel.hide();

			if (!FB.IsLoggedIn)
			{
				Debug.Log("User cancelled login");
			}

			callback();

		};

		FB.LogInWithPublishPermissions(facebookPublishPermissions, doneLogginIn);
	}

	/// <summary>
	/// Needs a current access token; for user ID "123" and "scores" this gives "/123/scores".
	/// </summary>
	static string composeUserQuery(string theEndBit)
	{
		AccessToken accessToken = AccessToken.CurrentAccessToken;
		return string.Format("/{0}/{1}", accessToken.UserId, theEndBit);
	}

	static string composeAppQuery(string theEndBit)
	{
		string appID = EnvironmentController.stringForKey("FacebookAppID");
		return string.Format("/{0}/{1}", appID, theEndBit);
	}

	public static bool isLoggedIn()
	{
		return Facebook.Unity.FB.IsLoggedIn;
	}

	/// <summary>
	/// loadingScores is set and announced before the request so listeners can show a loading state;
	/// scoreGetCallback clears it.
	/// </summary>
	public static void tryCheckFBScore()
	{
		if (Facebook.Unity.FB.IsLoggedIn)
		{
			instance.loadingScores = true;
			notifyUpdate();

			string query = composeAppQuery("scores");
			FB.API(query, Facebook.Unity.HttpMethod.GET, scoreGetCallback);
		}
	}

	/// <summary>
	/// Rebuilds everything from scratch. An entry that is not a dictionary reaches FacebookScore as
	/// null. Each entry that is not the player counts as a friend; if several report isPlayer, the
	/// last one wins.
	/// </summary>
	void parseScores(List<object> queryList)
	{
		scoresInOrder.Clear();
		playerScore = null;
		friendCount = 0;
		MDebug.LogSalmon("queryList.Count: " + queryList.Count);
		for (int i = 0; i < queryList.Count; i++)
		{
			Dictionary<string, object> entry = queryList[i] as Dictionary<string, object>;
			FacebookScore currentRecord = new FacebookScore(entry);
			scoresInOrder.Add(currentRecord);
			if (currentRecord.isPlayer())
			{
				MDebug.LogSalmon("PLAYER: " + currentRecord.dump());
				playerScore = currentRecord;
				instance.userID = playerScore.userID;
				instance.userName = playerScore.userName;
			}
			else
			{
				MDebug.LogSeaFoam("NOT PLAYER: " + currentRecord.dump());
				friendCount++;
			}
		}
	}

	public int scoresCount()
	{
		return scoresInOrder.Count;
	}

	/// <summary>
	/// Descending by scoreValue; for example 5, 12, 8 becomes 12, 8, 5.
	/// </summary>
	public void sortScores()
	{
		scoresInOrder.Sort(
			delegate (FacebookScore x, FacebookScore y)
			{
				return y.scoreValue.CompareTo(x.scoreValue);
			}
		);
	}

	/// <summary>
	/// Out-of-range indexes return null instead of throwing; with 3 scores, index 3 gives null.
	/// </summary>
	public FacebookScore scoreAtIndex(int i)
	{
		if (i < 0 || i > scoresInOrder.Count - 1)
			return null;

		return scoresInOrder[i];
	}

	/// <summary>
	/// On error, the old scores and lastTimeScoreChecked are kept. The loading flag is cleared and
	/// listeners are notified in both cases.
	/// </summary>
	static void scoreGetCallback(IGraphResult result)
	{
		if (result.Error == null)
		{
			List<object> queryList = result.ResultDictionary["data"] as List<object>;
			SingletonMono<FacebookWrapper>.instance.parseScores(queryList);

			SingletonMono<FacebookWrapper>.instance.lastTimeScoreChecked = Time.timeSinceLevelLoad;

			tryPostHighScoreAutomatically();
		}

		instance.loadingScores = false;
		notifyUpdate();
	}

	public static void refreshFriendScores()
	{
		if (shouldReloadScore())
			tryCheckFBScore();
	}

	/// <summary>
	/// If the last success was at 30 s and it is now 100 s, elapsed is 70, so this returns false;
	/// at 121 s it returns true.
	/// </summary>
	public static bool shouldReloadScore()
	{
		if (instance.loadingScores)
			return false;

		float lastChecked = instance.lastTimeScoreChecked;
		float elapsedTime = Time.timeSinceLevelLoad - lastChecked;
		if (elapsedTime > 90)
		{
			return true;
		}

		return false;
	}

	public static bool canPostScore()
	{
		if (FB.IsLoggedIn && hasPermission("publish_actions"))
		{
			return true;
		}

		return false;
	}

	public static void tryPostHighScoreAutomatically()
	{
		if (canPostScore())
			postHighScore();
	}

	public static void postHighScore(bool force = false)
	{
	}

	/// <summary>
	/// Matches case-insensitively against the current access token's permissions, so a current
	/// token is required.
	/// </summary>
	static bool hasPermission(string permission)
	{
		string lowercasePerm = permission.ToLower();
		AccessToken accessToken = AccessToken.CurrentAccessToken;
		foreach (string perm in accessToken.Permissions)
		{
			if (perm.ToLower() == lowercasePerm)
				return true;
		}

		return false;
	}

	/// <summary>
	/// With publish permission already granted, it posts at once. Otherwise it asks for the
	/// permission behind a please-wait panel and posts only if the permission was granted. Both
	/// paths set the local playerScore value before scorePostCallback, whatever the result.
	/// </summary>
	public static void tryPostScore(int score)
	{
		MDebug.LogCarnation("postHighScore " + FB.IsLoggedIn + " " + score);

		if (FB.IsLoggedIn)
		{
			// let us go ahead post
			if (hasPermission("publish_actions"))
			{
				// A score of 250 produces "/<user id>/scores?score=250".
				FB.API(composeUserQuery("scores?score=" + score.ToString()), Facebook.Unity.HttpMethod.POST, (IGraphResult result) =>
				{
					if (instance.playerScore != null)
						instance.playerScore.scoreValue = score;
					scorePostCallback(result);
				});
				return;
			}

			tryGetPublishPermissionsWithCallback(true, ()=>
			{
				if (hasPermission("publish_actions"))
				{
					FB.API(composeUserQuery("scores?score=" + score.ToString()), Facebook.Unity.HttpMethod.POST, (IGraphResult result) =>
					{
						if (instance.playerScore != null)
							instance.playerScore.scoreValue = score;
						scorePostCallback(result);
					});
				}
				
			});
		}
	}

	/// <summary>
	/// Only a reply whose "success" value is true notifies listeners; other outcomes are just
	/// logged.
	/// </summary>
	static public void scorePostCallback(IGraphResult result)
	{
		MDebug.LogCarnation("scorePostCallback ");

		if (result.Error == null)
		{
			bool success = (bool)result.ResultDictionary["success"];
			if (success)
			{
				MDebug.LogChatreuse("SUCCESSFULLY POSTED SCORE!");
				notifyUpdate();
			}
			else
			{
				MDebug.LogOrange("DID NOT POST SCORE!");
			}
		}
		else
		{
			MDebug.LogDarkRed("DID NOT POST SCORE, there was an error: " + result.Error);
		}
	}

	/// <summary>
	/// Uses the iOS link and icon keys by default and replaces both when the marketplace is Google.
	/// </summary>
	public static void sendAppInvite()
	{
		string appLink = EnvironmentController.stringForKey("facebook app link iOS");
		string appIconUrl = EnvironmentController.stringForKey("facebook app link icon iOS");
		if(EnvironmentController.marketplace() == EnvironmentMarketplace.Google)
		{
			appLink = EnvironmentController.stringForKey("facebook app link Google");
			appIconUrl = EnvironmentController.stringForKey("facebook app link icon Google");
		}

		FB.Mobile.AppInvite(new Uri(appLink), new Uri(appIconUrl), appInviteCallback);
	}

	public static void appInviteCallback(IAppInviteResult result)
	{
		
	}
}
