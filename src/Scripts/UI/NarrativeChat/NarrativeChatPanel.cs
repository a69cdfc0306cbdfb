/*
 * Runs the chat-style narrative screen. showNarrative opens the UI with a holder and a callback,
 * and setPanelContext builds one hidden message per chat entry. On move-in the messages either
 * play one by one on first viewing, or all appear at once with a selfie added when the holder has
 * a level. A tap sets inputRegistered, which ends the current wait; after the last message a
 * further tap closes the panel and calls completion. Moving out destroys the messages and restores
 * the audio mix.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SVGImporter;

public sealed class NarrativeChatPanel : MonoBehaviour
{
    [Header("Chat messages")]
    public Transform narrativeMessageParent;
    public NarrativeChatMessage messageTemplate;

    [Header("Chat Window Top")]
    public SVGImage messageAvatar;
    public Text messageTitle;
    public Text messageSubtitle;

    [Header("Interaction")]
    public ScrollRect scrollRect;
    public float scrollSpeed = 2.5f;
    public float delayBetweenMessages = 1f;

    private List<NarrativeChatMessage> chatMessages;
    private NarrativeChatHolder chatHolder;
    private System.Action completion;
    private bool inputRegistered;

    public static void showNarrative(NarrativeChatHolder holderPrefab, System.Action completion = null)
    {
        // These keys must match the lookups in setPanelContext.
        Dictionary<string, object> panelContext = new Dictionary<string, object>{
			{ "holderPrefab", holderPrefab },
            { "completion", completion }
		};

        MenuController.showUI("narrativeChatPanel", panelContext);
        SingletonMono<SoundController>.instance.setAudioMixToChatPanelMode();
    }

    public void setPanelContext(object context)
    {
        Dictionary<string, object> panelContext = context as Dictionary<string, object>;

        // The setup calls below dereference chatHolder, so the holderPrefab entry must be a
        // NarrativeChatHolder. completion may be null.
        completion = panelContext["completion"] as System.Action;
        chatHolder = panelContext["holderPrefab"] as NarrativeChatHolder;

        SetupChatWindowTop();
        SetupChatMessages();

        inputRegistered = false;

        // Starts at the bottom with user scrolling off. Update keeps easing back to the bottom
        // while vertical scrolling stays disabled.
        scrollRect.verticalNormalizedPosition = 0.0f;
        scrollRect.vertical = false;
    }

    public void panelDidTap()
    {
        inputRegistered = true;
    }

    void panelDidMoveIn()
    {
        if (chatHolder.hasNarrativeBeenSeen())
        {
            ShowAllMessagesImmediately();
        }
        else
        {
            // The narrative is marked as seen before playback starts, so closing mid-animation
            // still counts as seen.
            chatHolder.markNarrativeAsSeen();
            StartCoroutine(ShowMessagesAnimation());
        }
    }

    void panelDidMoveOut()
    {
        for (int i = 0; i < chatMessages.Count; i++)
        {
            Destroy(chatMessages[i].gameObject);
        }

        chatMessages.Clear();
        SingletonMono<SoundController>.instance.setAudioMixToStandard();
    }

    private IEnumerator ShowMessagesAnimation()
    {
        int activeMessages = 0;

        // Each message gets a delayBetweenMessages pause, is activated so OnEnable starts its
        // appear animation, then waits AppearTime before it is forced to finish with sound. A tap
        // ends only the current wait, because the flag is reset after each one.
        while (activeMessages < chatMessages.Count)
        {
            // Show typing state
            float finishTime = Time.time + delayBetweenMessages;

            while (Time.time < finishTime && !inputRegistered)
            {
                yield return null;
            }

            inputRegistered = false;

            // Show message
            NarrativeChatMessage message = chatMessages[activeMessages];
            message.gameObject.SetActive(true);
            finishTime = Time.time + message.AppearTime;

            // Wait
            while (Time.time < finishTime && !inputRegistered)
            {
                yield return null;
            }

            inputRegistered = false;

            // Forcefully show content
            message.FinishShowAnimation(true);
            activeMessages += 1;
        }

        // Starts the close wait only after the last message has been forced to finish.
        StartCoroutine(WaitToCloseRoutine());
    }

    private void ShowAllMessagesImmediately()
    {
        // Is there a selfie?
        if (CanShowSelfie())
        {
            // The selfie comes from the world that contains the holder's level.
            WorldMeta theWorld = SingletonMono<LevelController>.instance.worldForLevelNumber(chatHolder.levelNumber);
            SVGAsset selfie = SvgLibrary.svgWithName(theWorld.selfieSvgName);

            NarrativeChatMessage newMessage = Instantiate(messageTemplate, narrativeMessageParent, false);
            newMessage.BootstrapSelfie(selfie, chatHolder.avatarIcon, theWorld);
            chatMessages.Add(newMessage);
        }

        for (int i = 0; i < chatMessages.Count; i++)
        {
            chatMessages[i].gameObject.SetActive(true);
            chatMessages[i].FinishShowAnimation(false);
        }

        // User scrolling is switched on, and the jump to the bottom is set a frame later, after
        // the newly shown messages have been laid out.
        scrollRect.vertical = true;
        AnimationHelper.playOnNextFrame(this, () => scrollRect.verticalNormalizedPosition = 0.0f);
        StartCoroutine(WaitToCloseRoutine());
    }

    private bool CanShowSelfie()
    {
        // A level number of 0 means the holder has no world selfie.
        if (chatHolder == null)
        {
            return false;
        }

        if (chatHolder.levelNumber == 0)
        {
            return false;
        }

        return true;
    }

    private IEnumerator WaitToCloseRoutine()
    {
        // The flag is reset so that a tap registered earlier does not close the panel immediately.
        inputRegistered = false;

        while (!inputRegistered)
        {
            yield return null;
        }

        MenuController.popUI();

        if (completion != null)
        {
            completion();
        }
    }

    private void SetupChatWindowTop()
    {
        messageAvatar.vectorGraphics = chatHolder.avatarIcon;
        messageTitle.text = LocalizationController.stringForKey(chatHolder.TitleLocKey);
        messageSubtitle.text = LocalizationController.stringForKey(chatHolder.SubtitleLocKey);
    }

    private void SetupChatMessages()
    {
        // Deactivating the template first means each clone is created inactive, so the messages
        // stay hidden until they are shown.
        messageTemplate.gameObject.SetActive(false);

        if (chatMessages == null)
        {
            chatMessages = new List<NarrativeChatMessage>();
        }

        List<NarrativeChatContent> messages = chatHolder.chatMessages;

        for (int i = 0; i < messages.Count; i++)
        {
            NarrativeChatMessage newChat = Instantiate(messageTemplate, narrativeMessageParent, false);
            string soundKey = GetMessageSound(messages[i]);
            newChat.BootstrapMessage(messages[i], soundKey);
            chatMessages.Add(newChat);
        }
    }

    private string GetMessageSound(NarrativeChatContent message)
    {
        if (message.messageType == NarrativeChatType.Piffle)
        {
            return "UI_Chat_Message_piffle";
        }

        // Friend messages use the alternate sound key when they are flagged as the second
        // character's audio.
        return message.isSecondCharacterAudio ? chatHolder.FriendSoundKeyAlt : chatHolder.FriendSoundKey;
    }

    void Update()
    {
        // At scrollSpeed 2.5, a scroll position of 1 reaches the bottom in 0.4 seconds. This stops
        // once user scrolling is enabled.
        if (!scrollRect.vertical && scrollRect.verticalNormalizedPosition != 0.0f)
        {
            scrollRect.verticalNormalizedPosition = Mathf.MoveTowards(scrollRect.verticalNormalizedPosition, 0.0f, scrollSpeed * Time.deltaTime);
        }
    }
}
