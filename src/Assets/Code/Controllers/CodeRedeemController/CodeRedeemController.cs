using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public enum SupportCodeStatus
{
	none,
	noCode,
	alreadyClaimed,
	success,
	failed
}

/// <summary>
/// Sends a support code to the redeem server, grants what comes back, and remembers redeemed codes
/// locally so a repeated code is rejected without a request.
/// </summary>
public sealed class CodeRedeemController : MonoBehaviour
{
    public string gameName = "Piffle";                              // What the game is called in the directory
    public string customerSupportURL = "https://redeem-api.example/prod/redeem";	// The url that we are sending the server to

    private string lastCode = string.Empty;								// Keep track of what code we last used
	private bool firstTry = true;						// will resend after a failed attempt after a bit

	private System.Action<SupportCodeStatus> completionAction; 

	private GameStateList stateList;
	private bool didBoot = false;
	private List<string> codesAlreadyRedeemed = new List<String>();

	/// <summary>
	/// Runs once per instance. It loads the saved list as a count followed by that many strings,
	/// and null entries are skipped.
	/// </summary>
	void bootstrap()
	{
		if( didBoot )
		{
			return;
		}
		didBoot = true;

		stateList = new GameStateList( "cdredm" );
		codesAlreadyRedeemed.Clear();

		int count = stateList.nextInt();
		for( int i = 0; i < count; i++ )
		{
			string next = stateList.nextString();
			if( next != null )
			{
				codesAlreadyRedeemed.Add( next );
			}
		}
	}

	/// <summary>
	/// Writes the same layout that bootstrap reads: the count first, then each code. Changing this
	/// order breaks loading of saves already written.
	/// </summary>
	void saveState()
	{
		stateList.reset();
		stateList.pushState( codesAlreadyRedeemed.Count );
		for( int i = 0; i < codesAlreadyRedeemed.Count; i++ )
		{
			stateList.pushState( codesAlreadyRedeemed[i] );
		}

		stateList.save();
	}

	string codeWhatWeAreCurrentlyRedeeming;
	/// <summary>
	/// Called only after the server answers success or claimed, so a code that failed or timed out
	/// can be tried again.
	/// </summary>
	void addCurrentCodeToRedeemedList()
	{
		codesAlreadyRedeemed.Add( codeWhatWeAreCurrentlyRedeeming );
		saveState();

		codeWhatWeAreCurrentlyRedeeming = null;
	}

	bool hasAlreadyRedeemed( string theCode )
	{
		// Check the ones from the server
		if( codesAlreadyRedeemed.Contains( theCode ) )
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// firstTry is reset here so each new request gets one automatic retry.
	/// </summary>
	public void redeemCustomerSupportCode(string theCode, System.Action<SupportCodeStatus> complete)
	{
		bootstrap();

		// Prep to do the redeem
		firstTry = true;
		completionAction = complete;
		lastCode = theCode;
		tryRedeemCode( theCode );
	}

	void tryRedeemCode(string theCode)
	{
		// Set before the checks so addCurrentCodeToRedeemedList records this exact code.
		codeWhatWeAreCurrentlyRedeeming = theCode;

		// Sanity check
		if( theCode == string.Empty )
		{
			// Only the empty string is caught here. A null code goes on to the list check and the
			// form.
			tryExecuteCompletionAction( SupportCodeStatus.noCode );
			return;
		}


		// Check if it has been redeemed already
		if( hasAlreadyRedeemed( theCode ) )
		{
			MDebug.LogPink("[CodeRedeemController] Code Already Redeemed, client side check" );
			// Uses the same 2 second delay as the server's claimed answer, so both cases reach the
			// caller the same way.
			AnimationHelper.playAfterDelay( this, 2f, () => 
			{
				tryExecuteCompletionAction( SupportCodeStatus.alreadyClaimed );	// Tell it to shutup!
			});
			return;
		}

		
		// Create a form object for sending the code to the server
		WWWForm form = new WWWForm();

		// Assign the inputted code
		form.AddField( "supportid", codeWhatWeAreCurrentlyRedeeming );
		// ADD GAMESTATE
		if (GameStateController.instance != null)
		{
			// The game state and game name are sent only when a GameStateController exists.
			// Otherwise only the code is sent.
			string theGameState = GameStateController.instance.base64State();
			form.AddField("gamestate", theGameState);
			form.AddField("gameid", gameName);
		}

		MDebug.Log("[CodeRedeemController] Sending request to: " + customerSupportURL);
		
		// Send the code to the server
		WWW www = new WWW(customerSupportURL, form);
		
		// Exactly one of the two handlers runs per request: after the server answers, after an
		// error, or when the 30 second wait runs out.
		StartCoroutine(waitForResponse(www, handleServerResponse, handleServerError));
	}
	
	void handleServerResponse( WWW theWWW )
	{
		MDebug.Log("[CodeRedeemController] Got respons from the server: " + theWWW.text );
		Dictionary<string, object> dict = GenericsJSONParser.JsonDecode(theWWW.text) as Dictionary<string, object>;

		// "message" decides the outcome. "success", "claimed" and "not found" each finish here,
		// and any other value falls through to the retry check.
		if ( dict.ContainsKey( "message" ) )
		{
			if( SystemHelper.stringsMatch( (dict[ "message" ] as string), "success" ) )
			{
				MDebug.LogPink("[CodeRedeemController] DUMP: " + GenericsJSONParser.JsonEncode( dict ) );

				if( dict.ContainsKey( "data" ) == false )
				{
					tryExecuteCompletionAction( SupportCodeStatus.failed );
					return;
				}

				List<object> dataList = dict[ "data" ] as List<object>;

				// Look to see if it has items
				MDebug.LogYellow( "[CodeRedeemController] LIST: " + dataList.Count );
				List<RedeemItem> itemList = new List<RedeemItem>();
				int redeemedCoinsCount = 0;
				// Each data entry may carry items, currency and adfree together. Coins are summed
				// over all entries, so entries with currency 50 and 25 give 75.
				for( int i = 0; i < dataList.Count; i++ )
				{
					Dictionary<string, object> dataDict = dataList[ i ] as Dictionary<string, object>;

					if( dataDict.ContainsKey( "items" ) )
					{
							List<object> items = dataDict[ "items" ] as List<object>;
							for( int j = 0; j < items.Count; j++ )
							{
								Dictionary<string, object> item = items[ j ] as Dictionary<string, object>;
								// Make sure we have all the correct keys
								if( item.ContainsKey( "itemID" ) && item.ContainsKey( "itemType" ) && item.ContainsKey( "itemArgs" ) )
								{
									string itemName = item[ "itemType" ] as string;
									// Items of an unknown type are dropped without failing the
									// redeem.
									if( RedeemItem.IsValidRedeemType( itemName ) )
									{
 										string itemID = item[ "itemID" ] as string;
										string itemArgs = item[ "itemArgs" ] as string;

										RedeemItem ri = new RedeemItem( itemID, itemName, itemArgs );
										itemList.Add( ri );
									}
								}
							}
					}

					// We need to check currency because you can't send currency along with item Vals.
					if( dataDict.ContainsKey( "currency" ) )
					{
						int coins = dataDict[ "currency" ].ToString().parseInt();
						redeemedCoinsCount += coins;
					}

					// We need to check "adfree" for No Ads i/a/p
					if( dataDict.ContainsKey( "adfree" ) )
					{
						int adfree = dataDict[ "adfree" ].ToString().parseInt();
						// Only the value 1 unlocks no-ads.
						if( adfree == 1 )
						{
							removeAds();
						}
					}



				}
				// The code is saved as redeemed before the rewards are shown, so it stays recorded
				// even if the chest panel never finishes.
				addCurrentCodeToRedeemedList();
				redeemAll( redeemedCoinsCount, itemList );
				return;
			}
			else if (SystemHelper.stringsMatch( (dict[ "message" ] as string), "claimed" ) )
			{
				// Codes the server says are claimed are also saved, so later tries are rejected
				// locally.
				addCurrentCodeToRedeemedList();
				AnimationHelper.playAfterDelay( this, 2f, () => 
				{
					tryExecuteCompletionAction( SupportCodeStatus.alreadyClaimed );	// Tell it to shutup!
				});
				return;
			}
			else if (SystemHelper.stringsMatch( (dict[ "message" ] as string), "not found" ) )
			{
				tryExecuteCompletionAction( SupportCodeStatus.noCode );
				return;
			}
			// No else because we fall down to below here for third and unexpected cases
		}

		// By trying twice, about one second apart we fix occasional database errors on their own.
		if ( dict.ContainsKey( "errorMessage" ) )
		{
			// After a server errorMessage there is only one retry per request, one second later,
			// with the same code.
			if( firstTry )
			{
				firstTry = false;
				AnimationHelper.playAfterDelay( this, 1f, () => 
				{
					tryRedeemCode( lastCode );
				});
				return;
			}
		}

		// If anything goes wrong, likely the user used an invalid code
		tryExecuteCompletionAction( SupportCodeStatus.failed );
	}

	/// <summary>
	/// Every outcome goes through here, and completionAction may be null.
	/// </summary>
	void tryExecuteCompletionAction( SupportCodeStatus code )
	{
		if( completionAction != null)
		{
			completionAction( code );
		}
	}

	private void removeAds()
	{
		AdNetworkController.unlockNoAdsIAP( );
	}

	void redeemAll( int currency, List<RedeemItem> items )
	{
		List<string> rewards = new List<string>();
		
		// Zero or negative currency adds no coin reward.
		if( currency > 0)
		{
			rewards.Add( string.Format( "coins:{0}", currency));
		}

		foreach( RedeemItem i in items )
		{
			if( i.isValidReward() )
			{
				rewards.Add( i.getRewardString() );
			}
		}

		PleaseWaitPanel.hide();

		// Success is reported only when the chest panel finishes.
		ChestOpenPanel.showChestOpen( rewards, "redeem", BoxType.standard, ()=>
		{
			tryExecuteCompletionAction( SupportCodeStatus.success );
		});
	}

	void handleServerError( WWW theWWW )
	{
		Debug.LogError("[CodeRedeemController] [REDEEM]: Got error from the server: " + theWWW.error );
		tryExecuteCompletionAction( SupportCodeStatus.failed );
	}
	
	IEnumerator waitForResponse(WWW www, Action<WWW> onSuccess, Action<WWW> onFailure)
	{
		Debug.Log ("[CodeRedeemController] Sending request...");
		// Polls every half second, so the 30 second limit allows 60 polls. A request still running
		// after that is reported as a failure.
		var timeout = 30f; //30 second timeout on the hit
		var delay = new WaitForSeconds(.5f);
		while (timeout > 0f && !www.isDone) {
			yield return delay;
			timeout -= 0.5f;
			MDebug.Log("[CodeRedeemController] TIMEOUT: " + timeout );
		}
		
		if (!www.isDone || !string.IsNullOrEmpty(www.error)) {
			onFailure(www);
		} else {
			onSuccess(www);
		}
	}
}
