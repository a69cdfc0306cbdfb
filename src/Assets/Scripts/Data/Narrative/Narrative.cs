/*
 * Holds the per-level configuration of a scripted chat: a header avatar, localization prefixes and
 * an ordered list of messages. It derives localization and sound keys from those prefixes. It
 * records in player state whether the chat for its level has been seen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One message in a chat, with its type, typing delay, emojis, localized text key and avatar.
/// isSecondCharacterAudio selects the second character's chat sound.
/// </summary>
[Serializable]
public class NarrativeChatContent {
	public NarrativeChatType messageType;
	public float typingDelaySecs;
	public SVGImporter.SVGAsset[] emojis;
	public string messageLocKey;
	public SVGImporter.SVGAsset friendAvatar;
	public bool isSecondCharacterAudio;
}

/// <summary>
/// Configured on a scene object, one per narrative level. levelNumber also keys the saved
/// seen-state.
/// </summary>
public class NarrativeChatHolder : MonoBehaviour {
	[Header("Configuration")]
	public int levelNumber;

	[Header("Configuration - Chat Header")]
	[Tooltip("Avatar icon of the person piffle is talking to")]
	public SVGImporter.SVGAsset avatarIcon;

	[Tooltip("Loc prefix to help populate the title and subtitle of the chat window")]
	public string characterLocPrefix;

	[Tooltip("Second prefix used to add second character chat sounds to narrative chat content")]
	public string secondCharacterPrefix;

	public bool useAlternativeTitleKeys;

	public string altCharacterLocPrefix;

  /// <summary>
  /// When useAlternativeTitleKeys is set, altCharacterLocPrefix is used instead, e.g. prefix "abc"
  /// yields "abc_chat_title". SubtitleLocKey follows the same rule.
  /// </summary>
  public string TitleLocKey {
    get {
      if(this.useAlternativeTitleKeys){
      	return string.Format("{0}_chat_title", this.altCharacterLocPrefix);
      } else {
      	return string.Format("{0}_chat_title", this.characterLocPrefix);
      }
    }
  }

  public string SubtitleLocKey {
    get {
      if(this.useAlternativeTitleKeys){
      	return string.Format("{0}_chat_subtitle", this.altCharacterLocPrefix);
      } else {
      	return string.Format("{0}_chat_subtitle", this.characterLocPrefix);
  	  }
    }
  }

  /// <summary>
  /// This returns an empty string instead of a half-built key when no prefix is set.
  /// FriendSoundKeyAlt does the same with secondCharacterPrefix.
  /// </summary>
  public string FriendSoundKey {
    get {
      if(string.IsNullOrEmpty(this.characterLocPrefix)){
        return string.Empty;
      }
      return string.Format("UI_Chat_Message_{0}", this.characterLocPrefix);
    }
  }

  public string FriendSoundKeyAlt {
    get {
      if(string.IsNullOrEmpty(this.secondCharacterPrefix)){
        return string.Empty;
      }

      return string.Format("UI_Chat_Message_{0}", this.secondCharacterPrefix);
    }
  }

	[Header("Configuration - Chat Content")]
	public List<NarrativeChatContent> chatMessages;

	/// <summary>
	/// The saved entry's presence alone means seen; the stored time is not read here.
	/// </summary>
	public bool hasNarrativeBeenSeen(){
		return GameStateController.playerKeyExists(this.GetSaveKey());
	}

	public void clearState(){
		GameStateController.removePlayerKey(this.GetSaveKey());
	}

	/// <summary>
	/// The current time is stored under the level key. clearState and unmarkNarrativeAsSeen both
	/// remove that entry.
	/// </summary>
	public void markNarrativeAsSeen(){
		GameStateController.setPlayerDateTimeForKey(this.GetSaveKey(), TimeController.timeNow());
	}

	public void unmarkNarrativeAsSeen(){
		GameStateController.removePlayerKey(this.GetSaveKey());
	}

	/// <summary>
	/// For example, level 12 gives "narrativeChat-level-12", so two holders with the same
	/// levelNumber share one seen-state.
	/// </summary>
	private string GetSaveKey(){
		return string.Format("narrativeChat-level-{0}", this.levelNumber);
	}
}
