/*
 * Reads a stored deep link from PlayerPrefs whenever the map panel is shown and checks it against
 * the configured custom URL scheme. It then takes the text after the first '=' as a support code
 * and passes it to the CodeRedeemController. The redeem status that comes back picks which result
 * panel is shown. bootstrap registers the notification observer and OnDestroy removes it.
 */
using UnityEngine;
using System;

public sealed class DeepLinkController : BootableMonoBehaviour
{
	public bool testInEditor;
	public string testCode;
	
	public override void bootstrap( System.Action completion )
	{
		// completion is called straight away, so booting never waits for a link; getURI runs again
		// on every later map panel show.
		NotificationServer.instance.addObserver( gameObject, "MapPanelDidShowNotification", getURI );
		completion();
	}

	private void OnDestroy()
	{
		NotificationServer.instance.removeObserver( gameObject, "MapPanelDidShowNotification" );
	}

	void getURI()
	{
		// Below level 3 the method returns before touching PlayerPrefs, so a stored link stays and
		// is tried on a later map show.
		if( LevelController.instance.highestLevelUnlocked() < 3 )
		{
			return;
		}
		
		if (PlayerPrefs.HasKey("url") || PlayerPrefs.HasKey("mightyurl"))
		{
			string str = PlayerPrefs.GetString("url", string.Empty);
			// When both keys exist, the "mightyurl" value replaces the "url" value.
			if (PlayerPrefs.HasKey("mightyurl"))
			{
				str = PlayerPrefs.GetString("mightyurl", string.Empty);
			}
			
			if (string.IsNullOrEmpty(str))
			{
				Debug.Log("[DeepLinkController] mightyurl is NULL");
				return;
			}
			
			MDebug.Log( "[DeepLinkController] Passed data: " + str );
			
			string schemeString = EnvironmentController.stringForKey("CustomURLScheme");
			if (!str.StartsWithFast(schemeString))
			{
				Debug.Log( "[DeepLinkController] I do not know this urlscheme: " + str );
				return;
			}
			
			string[] bits = str.Split( '=' );
			if( bits.Length < 2 )
			{
				Debug.Log( "[DeepLinkController] Failed to string split, you should have an = in your url before your guid." );
				return;
			}
			string guid = bits[ 1 ];
			Debug.Log( "[DeepLinkController] GUID extracted: " + guid );

			// Let the deeplink attempt to redeem GUID
			CodeRedeemController redeemer = FindObjectOfType<CodeRedeemController>();
			if( redeemer != null )
			{
				// The code is cached in guid before the delay, and the keys below are deleted
				// before this callback runs.
				AnimationHelper.playAfterDelay( this, 0.125f, ()=> 
				{
					redeemer.redeemCustomerSupportCode( guid, supportCodeDidReturn );
				});
			}
			else
			{
				Debug.LogError( "[DeepLinkController] ERROR: Cannot find CodeRedeemController" );
			}
			
			// The keys are cleared once the scheme and '=' checks pass, even if no redeemer was
			// found; the earlier returns leave them stored.
			PlayerPrefs.DeleteKey("url");
			PlayerPrefs.DeleteKey("mightyurl");
			PlayerPrefs.Save();
		}
	}

	#region supportcode_delegate
	/// <summary>
	/// Statuses none and failed both fall through to the generic failure panel.
	/// </summary>
	void supportCodeDidReturn( SupportCodeStatus status )
	{
		PleaseWaitPanel.hide();
		if( status == SupportCodeStatus.success )
		{
			SupportRedeemPanel.showRedeemPanel("support_success");
		}
		else if( status == SupportCodeStatus.noCode )
		{
			SupportRedeemPanel.showRedeemPanel("support_fail_not_found" );
		}
		else if( status == SupportCodeStatus.alreadyClaimed )
		{
			SupportRedeemPanel.showRedeemPanel("support_fail_claimed" );
		}	
		else
		{
			SupportRedeemPanel.showRedeemPanel("support_fail_generic" );
		}
	}
	#endregion
}
