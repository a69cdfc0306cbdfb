using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook.Unity;
using System.IO;

/// <summary>
/// One entry from the app's scores query. Building one immediately starts loading the profile
/// picture, from the cache file or from the Graph API.
/// </summary>
public sealed class FacebookScore
{
	public int scoreValue;
	public string userName;
	public string userID;

	public Texture2D profileTexture;

	static Action<string, string> textureDownloadFailure = delegate(string downloadID, string error)
	{
		MDebug.LogError("[FACEBOOK] downloadProfileTexture failed. Oh well. " + error);
	};

	/// <summary>
	/// The record must hold "score" and a "user" dictionary with "id" and "name"; a missing key
	/// throws KeyNotFoundException.
	/// </summary>
	public FacebookScore(Dictionary<string, object> record)
	{
		scoreValue = MathfExtensions.parseInt(record["score"]);

		Dictionary<string, object> user = record["user"] as Dictionary<string, object>;
		userID = user["id"] as string;
		userName = user["name"] as string;

		loadProfileTexture();
	}

	public bool isPlayer()
	{
		AccessToken accessToken = AccessToken.CurrentAccessToken;

		// Both IDs are lowercased, so the match ignores case.
		if (accessToken.UserId.ToLower() == this.userID.ToLower())
			return true;


		return false;
	}

	/// <summary>
	/// Returns true only when the cached file exists and is fresh. A stale file is still loaded and
	/// shown; returning false only asks the caller to fetch again.
	/// </summary>
	bool loadCachedProfileTexture()
	{
		string texLocation = this.textureLocation();

		if (!File.Exists(texLocation))
			return false;

		byte[] pngData = File.ReadAllBytes(texLocation);
		// The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded image.
		Texture2D tempPicture = new Texture2D(2, 2);
		tempPicture.LoadImage(pngData);
		profileTexture = tempPicture;

		MDebug.LogOrange("LOADED CACHED IMAGE!");

		NotificationServer.instance.postNotification("FacebookLoginDetailsHaveChanged");

		// if more than X days old, let us also reload!
		// load it anyway! but reload if you want
		DateTime timeNow = TimeController.timeNow();
		DateTime lastLogin = File.GetLastWriteTimeUtc(texLocation);
		// Random.Range with ints excludes the upper bound, so the age limit is 3, 4 or 5 days,
		// picked anew on each call.
		if ((timeNow - lastLogin).TotalDays > UnityEngine.Random.Range(3, 6))
		{
			MDebug.LogOrange("but it was old so I reloaded it");
			return false;
		}

		return true;
	}

	void loadProfileTexture()
	{
		if (loadCachedProfileTexture())
			return;

		// Without a login there is no fetch, and a missing cache leaves profileTexture null.
		if (!FB.IsLoggedIn)
			return;

		// there is also the possibility of:
		// <width>, <height> -- Specify dimensions of the image to be returned. If only a single value is provided, this value will used for both width and height. If you don't include this parameter, you'll get a 50px by 50px image back. Max size for either height or width is 720.
		// type -- one of "square", "small", or "normal". If type is not included, an image of 50px by 50px will be returned.
		string queryString = $"/{userID}/picture?type=square";
		FB.API(queryString, Facebook.Unity.HttpMethod.GET, profileQueryResult, null);
	}

	void profileQueryResult(IGraphResult result)
	{
		if (result.Error != null)
		{
			MDebug.LogBlue("ERROR: " + result.Error);
			return;
		}

		profileTexture = result.Texture;
		NotificationServer.instance.postNotification("FacebookLoginDetailsHaveChanged");

		byte[] encoded = result.Texture.EncodeToJPG();
		MDebug.LogSeaFoam(textureLocation());
		// The write time of this file is what loadCachedProfileTexture uses as the image's age.
		SystemHelper.writeBytesToFile(textureLocation(), encoded);
	}

	string textureLocation()
	{
		// One cache file per user ID, so every friend keeps a separate picture.
		return SystemHelper.documentFilePath(userID + "_profile.jpg");
	}


	void downloadProfileTexture(string endpoint)
	{
		Action<string, WWW> success = delegate(string downloadID, WWW www)
		{
			profileTexture = www.texture;
		};

		DownloadHelper.download(SingletonMono<FacebookWrapper>.instance, endpoint, success, textureDownloadFailure, userID);
	}

	public string dump()
	{
		return this.userID + " " + this.userName + " " + this.scoreValue;
	}
}
