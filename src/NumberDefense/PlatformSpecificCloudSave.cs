/*
 * Keeps one shared key-value store that mirrors the platform cloud save: iCloud key-value storage
 * on Apple iOS and tvOS, a GPGSCloudSave helper on Google Play, and a local JSON file in the
 * editor. bootstrap picks the backend once, and each backend pushes its full contents into
 * cloudStoreDidChange. That method rebuilds the dictionary with lowercased keys, runs the
 * registered callback and posts CloudStoreDidUpdateNotification. Reads come from that dictionary.
 * setString, saveToCloud and deleteAll return early until cloudHasBooted is set, then route to the
 * backend that matches both platform and marketplace.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Handles the iCloud and Google Play cloud save requirements
/// </summary>
public sealed class PlatformSpecificCloudSave
{
	public static PlatformSpecificCloudSave instance {
		get {
			// Created lazily on first access; the static helpers all go through this one instance.
			if (sharedInstance == null) {
				sharedInstance = new PlatformSpecificCloudSave();
			}
			return sharedInstance;
		}
	}
	
	//
	// Force Refreshes the cloud key-value store from the platform.
	//
	public void forceRefresh()
	{
		MDebug.LogLtBlue("[PlatformSpecificCloudSave] forceRefresh");
		
		// Only iOS/tvOS and the editor refresh; on Google Play and Amazon this call only logs.
		if (isIOS() || isTVOS()) {
            MDebug.LogLtBlue("[PlatformSpecificCloudSave] forceRefresh - iOS/tvOS");
            MiOSCloudKeystore.requestCloudStore();
            return;
		}
        
        if (isEditor()) {
            MDebug.LogLtBlue("[PlatformSpecificCloudSave] forceRefresh - Editor");
            // Rereads the editor file after 0.25 seconds, with the ConfigurationController
            // instance hosting the delay.
            AnimationHelper.playAfterDelay(SingletonMono<ConfigurationController>.instance, 0.25f, () =>
                                                                      { loadForEditor(); });
            return;
        }
	}
	
	//
	// Whether or not we are in the editor?
	//
	private bool isEditor()
	{
		return Application.isEditor;
	}
	
	// 
	// Whether or not we are on iOS?
	//
	private bool isIOS()
	{
		// Platform and marketplace must both match; an iPhone build whose marketplace is not Apple
		// skips every iCloud branch.
		if (Application.platform != RuntimePlatform.IPhonePlayer) {
			return false; 
		}
		if (EnvironmentController.marketplace() == EnvironmentMarketplace.Apple) {
			return true; 
		}
		return false;
	}
	
	//
	// Whether or not we are on tvOS?
	//
	private bool isTVOS()
	{
		if (Application.platform != RuntimePlatform.tvOS) {
			return false; 
		}
		if (EnvironmentController.marketplace() == EnvironmentMarketplace.tvOS) {
			return true; 
		}
		return false;
	}
	
	//
	// Whether or not we are on Google Play?
	//
	private bool isGooglePlay()
	{
		// Google Play and Amazon share the Android platform and are told apart only by
		// marketplace.
		if (Application.platform != RuntimePlatform.Android) {
			return false; 
		}
		if (EnvironmentController.marketplace() == EnvironmentMarketplace.GooglePlay) {
			return true; 
		}
		return false;
	}
	
	//
	// Whether or not we are on Amazon?
	//
	private bool isAmazon()
	{
		if (Application.platform != RuntimePlatform.Android) {
			return false; 
		}
		if (EnvironmentController.marketplace() == EnvironmentMarketplace.Amazon) {
			return true; 
		}
		return false;
	}

	// External Bootstrapping
	public static void bootstrap(Action cloudUpdate)
	{
		// The action is stored before bootstrapping, so even the immediate update on the
		// cloud-disabled path reaches it.
		instance.cloudDidUpdateAction = cloudUpdate;
		instance.bootstrap();
	}

	// Is the service booted?
	public static bool needsBoot()
	{
		return !instance.hasBeenBootstrapped;
	}
	
	// Bootstrap the appropriate cloud service
	public void bootstrap()
	{
		// The flag is set before any work, so later calls return at once whatever the outcome;
		// nothing retries.
		if (hasBeenBootstrapped) {
			return;
		}
		
		hasBeenBootstrapped = true;

		// A false or missing "enablePlatformCloud" setting boots with an empty store and still
		// notifies listeners.
		if (EnvironmentController.boolForKey("enablePlatformCloud", false) == false) {
			MDebug.Log("[PlatformSpecificCloudSave] Cloud disabled");
			cloudHasBooted = true;
			cloudStoreDidChange(new Dictionary<string, object>());
			return;
		}
		
		if (isEditor()) {
			MDebug.LogSeaFoam("[PlatformSpecificCloudSave] Bootstrapping EDITOR");
			AnimationHelper.playAfterDelay(SingletonMono<ConfigurationController>.instance, 0.25f, () =>
			                                                 { 
                MDebug.LogOrange("STARTING LOGIN FROM BOOTSTRAP");
                loadForEditor();
			});
			
			return;
		}
		
		if (isIOS() || isTVOS()) {
			
			MDebug.Log("[PlatformSpecificCloudSave] Bootstrapping iCloud");
            // storeDidChangeAction is wired before startCloud and requestCloudStore, so a store
            // delivered by those calls reaches cloudStoreDidChange.
            MiOSCloudKeystore activeStore = MiOSCloudKeystore.startCloudKeystore();
            activeStore.storeDidChangeAction = cloudStoreDidChange;
            activeStore.startCloud();
            MiOSCloudKeystore.requestCloudStore();
			
			return;
		}
		
		// On Amazon, or on any other platform, none of these branches match, so cloudHasBooted
		// stays false and every write keeps returning early.
		if (isGooglePlay()) {
			
			MDebug.Log("[PlatformSpecificCloudSave] Bootstrapping GPGS");
			// An empty update first marks the cloud booted and notifies listeners; the GPGS helper
			// then reports into the same cloudStoreDidChange.
			cloudStoreDidChange(new Dictionary<string, object>());
			gpgsSaver = new GPGSCloudSave(cloudStoreDidChange);
			return;
		}
	}

	
	//
	// Retrieves all KVS Keys
	//
	public List<string> cloudKeys()
	{
		// Returns a copy, so callers can iterate while an update clears and refills the
		// dictionary.
		List<string> copyOfKeys = new List<string>(cloudStore.Keys);
		return copyOfKeys;
	}

	//
	// Retrieves the string value associated with 'key' 
	//
	public string stringForKey(string key)
	{				
		object theValue = null;
		// The key is lowercased to match storage, so "HighScore" and "highscore" read one entry; a
		// missing key and a stored null both return null.
		if (cloudStore.TryGetValue(key.ToLower(), out theValue)) {
			if (theValue != null) {
				return theValue.ToString();
			} else {
				MDebug.LogOrange("NULL VALUE FOR: " + key);
			}
		} 
		
		return null;
	}
	
	//
	// Sets/Updates the string 'theValue' for 'key' 
	//
	public void setString(string key, string theValue)
	{							
		if (cloudHasBooted == false) {
			return;
		}
		
		// On device the value goes only to the platform; cloudStore changes only when the platform
		// sends a new update.
		if (isIOS() || isTVOS()) {
			MiOSCloudKeystore.setCloudString(key, theValue);
			return;
		}
		
		if (isGooglePlay()) {
			if (gpgsSaver != null) {
				gpgsSaver.setCloudString(key, theValue);	
			}
			return;
		}
		
		if (isEditor()) {
            // Only the editor writes straight into the dictionary, which reaches disk on
            // saveToCloud.
            cloudStore[key.ToLower()] = theValue;
			return;
		}
		
	}
		
	//
	// Whether the cloud has finished booting
	//
	public bool cloudHasFinishedBooting()
	{
		return cloudHasBooted;
	}

	//
	// Central method for when the store changes
	//
	private void cloudStoreDidChange(Dictionary<string, object> theStore)
	{
		// Replaces rather than merges. A null store leaves it empty, but the callback and
		// notification still run.
		cloudStore.Clear();
		if (theStore != null) {
			MDebug.Log("[PlatformSpecificCloudSave] cloudStoreDidChange: " + theStore.Count);
			List<string> elementKeys = new List<string>(theStore.Keys);			

			for (int i = 0; i < elementKeys.Count; i++) {
				// If two keys differ only by case, the one enumerated later wins.
				cloudStore[elementKeys[i].ToLower()] = theStore[elementKeys[i]]; 
			}
			
		}
		
		// The callback runs before cloudHasBooted is set, so during the first platform update its
		// setString calls are ignored.
		if (cloudDidUpdateAction != null) {
			cloudDidUpdateAction();
		}
		
		cloudHasBooted = true; 
		NotificationServer.instance.postNotification("CloudStoreDidUpdateNotification");
	}

	//
	// This saves to a cloud solution
	//
	public void saveToCloud()
	{
		if (cloudHasBooted == false) {
			return;
		}
		
		if (isIOS() || isTVOS()) {

			// Each setString already went to MiOSCloudKeystore, so nothing is pending here.
			MDebug.LogLtBlue("[PlatformSpecificCloudSave] saveToCloud iOS/tvOS: nothing to do here.");
			return;
		}
		
		if (isGooglePlay()) {
			MDebug.LogLtBlue("[PlatformSpecificCloudSave] saveToCloud Google: " + gpgsSaver);
			if (gpgsSaver != null) {
				gpgsSaver.saveCloudStore();				
			}
			return;
		}
		
		if (isEditor()) {					
			string theFile = SystemHelper.documentFilePath("fakeICloudSave");			
            MDebug.LogLtBlue("[PlatformSpecificCloudSave] saveToCloud Editor: " + theFile);
			// The whole dictionary is written as JSON to the file that loadForEditor reads.
			string theJSON = GenericsJSONParser.JsonEncode(cloudStore);
			
			SystemHelper.saveStringToFile(theJSON, theFile);
			return;
		}
	}

    #region IME
	//
	// This loads the editor's stand-in cloud store
	//
	private void loadForEditor()
	{
		cloudStore.Clear();
		
		string theFile = SystemHelper.documentFilePath("fakeICloudSave");
		string theText = SystemHelper.stringWithContentsOfFile(theFile);		
		// A missing or empty file counts as an empty cloud and still notifies listeners.
		if (theText == null || theText.Length < 1) {
						
			cloudStoreDidChange(new Dictionary<string, object>());
			return;
		}

		var jsonObj = GenericsJSONParser.JsonDecode(theText);
		// JSON that is not an object gives null, which leaves the store empty.
		var theObject = jsonObj as Dictionary<string, object>;
		
		MDebug.LogLtBlue("[PlatformSpecificCloudSave] loadForEditor: " + theFile);
		cloudStoreDidChange(theObject);
	}
	
	//
	// clear the editor file
	//
	private void clearForEditor()
	{
		string theFile = SystemHelper.documentFilePath("fakeICloudSave");
		
		// Only the file is removed; cloudStore keeps its values until the next load.
		if (System.IO.File.Exists(theFile)) {
			System.IO.File.Delete(theFile);
		}
	}
    #endregion


	//
	// Deletes all data
	//
	public void deleteAll()
	{				
		if (cloudHasBooted == false) {
			return;
		}
		
		MDebug.Log("[PlatformSpecificCloudSave] deleteAll!");
		
		if (isIOS() || isTVOS()) {
			MiOSCloudKeystore.clearCloudStore();
			return;
		}
		
		if (isGooglePlay()) {
			if (gpgsSaver != null) {
				gpgsSaver.clearCloudStore();				
			}
			return;
		}
		
		if (isEditor()) {
			clearForEditor();
			return;
		}
		
	}
	
	private static PlatformSpecificCloudSave sharedInstance = null;					///< Singleton
	public		Action cloudDidUpdateAction;				///< Called whenever the cloud updates
	GPGSCloudSave	gpgsSaver;								///< GPGS Cloud Saving handler
	
	private 	bool									hasBeenBootstrapped;	///< Make sure this is only called once
	private		bool									cloudHasBooted;			///< Has the cloud finished
    private 	Dictionary<string, object>				cloudStore = new Dictionary<string, object>(); ///< iCloud store
}
