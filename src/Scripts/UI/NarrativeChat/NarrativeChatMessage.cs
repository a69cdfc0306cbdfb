/*
 * Renders one chat bubble. A Bootstrap method picks the side, avatar and content (an emoji row,
 * text or a selfie). Activating the object then plays the appear animation, shows a typing bubble
 * while a typing delay applies, and reveals the content. The panel can cut this short with
 * FinishShowAnimation. Content state is cleared on disable, so a message must be bootstrapped
 * again before it is re-enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SVGImporter;

public sealed class NarrativeChatMessage : MonoBehaviour
{
    [Header("Layout")]
    public RectTransform messageTransform;
    public HorizontalLayoutGroup messageLayout;
    public LayoutElement speechBubbleLayout;
    public LayoutElement typingBubbleLayout;
    public float messageBubbleHeight = 320f;
    public float selfieBubbleHeight = 750f;

    [Header("Avatars")]
    public SVGAsset piffleAvatarGraphic;
    public GameObject leftAvatarParent;
    public SVGImage leftAvatarImage;
    public GameObject rightAvatarParent;
    public SVGImage rightAvatarImage;

    [Header("Speech bubble")]
    public SimpleAnimator appearAnimation;
    public List<RectTransform> speechBubbles;
    public List<GameObject> leftTails;
    public List<GameObject> rightTails;

    [Header("Speech bubble parents")]
    public GameObject typingMessageParent;
    public GameObject contentMessageParent;

    [Header("Content")]
    public Text textMessage;
    public SVGImage selfieMessage;
    public HorizontalLayoutGroup emojiParentLayout;
    public SVGImage emojiMessageTemplate;

    private float typingDelay = 0f;
    private GameObject contentToShow;
    private string chatSoundKey;
    private WorldMeta theWorld;

    /// <summary>
    /// Animation length scaled by its forward speed, plus the typing delay. For example, duration
    /// 0.5, speed 2 and delay 1 give 0.25 + 1 = 1.25 seconds.
    /// </summary>
    public float AppearTime
    {
        get { return appearAnimation.duration / appearAnimation.forwardSpeed + typingDelay; }
    }

    void OnEnable()
    {
        // Without bootstrapped content the object switches itself off, so an empty bubble never
        // shows.
        if (contentToShow != null)
        {
            typingMessageParent.SetActive(typingDelay > 0.0f);
            appearAnimation.go(true);

            if (typingDelay > 0.0f)
            {
                // AppearTime already includes the typing delay, so the content appears once both
                // the animation and the typing phase have elapsed.
                AnimationHelper.playAfterDelay(this, AppearTime, () =>
                {
                    ShowMessageContent();
                });
            }
            else
            {
                ShowMessageContent();
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    void OnDisable()
    {
        // Clearing contentToShow makes the next OnEnable deactivate the object, unless a Bootstrap
        // call runs in between.
        contentToShow = null;
        theWorld = null;
        chatSoundKey = string.Empty;
    }

    public void FinishShowAnimation(bool playSound)
    {
        // Halts any coroutines on this component, then jumps the animation to its end and reveals
        // the content at once.
        StopAllCoroutines();

        appearAnimation.moveToEnd();
        ShowMessageContent();

        if (playSound)
        {
            // Falls back to the generic notification sound when the per-character key has no sound
            // event.
            if (SoundController.soundEventExists(chatSoundKey))
            {
                SoundController.playSoundEvent(chatSoundKey, null);
            }
            else
            {
                SoundController.playSoundEvent("UI_Chat_Notification", null);
            }
        }
    }

    public void BootstrapMessage(NarrativeChatContent content, string soundKey)
    {
        theWorld = null;
        chatSoundKey = soundKey;
        // The local value is passed to SetupMesssageContent, which stores it in the typingDelay
        // field.
        float typingDelay = content.typingDelaySecs;
        // Only Piffle messages sit on the right; friend messages sit on the left. A type other
        // than the three handled sets no content.
        bool isRightSide = content.messageType == NarrativeChatType.Piffle;

        if (content.messageType == NarrativeChatType.Piffle)
        {
            BootstrapEmojiMessage(content.emojis, piffleAvatarGraphic, isRightSide, typingDelay);
        }
        else if (content.messageType == NarrativeChatType.FriendEmoji)
        {
            BootstrapEmojiMessage(content.emojis, content.friendAvatar, isRightSide, typingDelay);
        }
        else if (content.messageType == NarrativeChatType.FriendText)
        {
            BootstrapTextMessage(LocalizationController.stringForKey(content.messageLocKey), content.friendAvatar, isRightSide, typingDelay);
        }
    }

    public void SelfiePressed()
    {
        // theWorld is set only by BootstrapSelfie, so only a selfie bubble opens the panel, and
        // only once that world is completed.
        if (theWorld != null && SingletonMono<LevelController>.instance.worldIsCompleted(theWorld.worldID))
        {
            SelfiePanel.showSelfiePanel(theWorld.localizedTitle(), SvgLibrary.svgWithName(theWorld.selfieSvgName), null);
        }
    }

    private void BootstrapEmojiMessage(SVGAsset[] content, SVGAsset avatar, bool isRight, float typingDelay)
    {
        SetupSides(avatar, isRight);
        SetupMesssageContent(typingDelay, false);

        float spacing = emojiParentLayout.spacing;
        float emojiSize = emojiMessageTemplate.GetComponent<LayoutElement>().preferredWidth;
        // Width fits the emojis plus one spacing gap before, between and after them. Three
        // 100-wide emojis with spacing 10 give 3*100 + 10*4 = 340. A flexible width of 0 stops the
        // bubble from stretching.
        speechBubbleLayout.preferredWidth = content.Length * emojiSize + spacing * (content.Length + 1);
        speechBubbleLayout.flexibleWidth = 0.0f;

        speechBubbleLayout.preferredHeight = messageBubbleHeight;
        typingBubbleLayout.preferredHeight = messageBubbleHeight;

        // The template stays hidden so that only the clones spawned under the emoji layout are
        // visible.
        emojiMessageTemplate.gameObject.SetActive(false);

        for (int i = 0; i < content.Length; i++)   // Spawn emojis
        {
            SVGImage newEmoji = Instantiate(emojiMessageTemplate, emojiParentLayout.transform);
            newEmoji.vectorGraphics = content[i];
            newEmoji.gameObject.SetActive(true);
        }
    }

    private void BootstrapTextMessage(string content, SVGAsset avatar, bool isRight, float typingDelay)
    {
        SetupSides(avatar, isRight);
        SetupMesssageContent(typingDelay, true);

        // A text bubble may stretch to the available width, unlike the fixed-width emoji bubble.
        speechBubbleLayout.flexibleWidth = 1.0f;
        speechBubbleLayout.preferredHeight = messageBubbleHeight;
        typingBubbleLayout.preferredHeight = messageBubbleHeight;

        textMessage.text = content;
    }

    public void BootstrapSelfie(SVGAsset selfie, SVGAsset avatar, WorldMeta theWorld)
    {
        // A selfie always sits on the left, has no typing phase and uses the taller bubble height.
        SetupSides(avatar, false);
        DisableContentObjects();

        speechBubbleLayout.preferredHeight = selfieBubbleHeight;
        selfieMessage.vectorGraphics = selfie;
        contentToShow = selfieMessage.gameObject;
        typingDelay = 0f;
        this.theWorld = theWorld;
    }

    /// <summary>
    /// Shows the avatar and tails for one side only and moves the pivots to the right edge (x = 1)
    /// or left edge (x = 0), so bubbles are anchored on that side.
    /// </summary>
    private void SetupSides(SVGAsset avatar, bool isRight)
    {
        leftAvatarParent.SetActive(!isRight);
        leftTails.ForEach((GameObject tail) => tail.SetActive(!isRight));

        rightAvatarParent.SetActive(isRight);
        rightTails.ForEach((GameObject tail) => tail.SetActive(isRight));

        if (isRight)
        {
            rightAvatarImage.vectorGraphics = avatar;
        }
        else
        {
            leftAvatarImage.vectorGraphics = avatar;
        }

        messageTransform.pivot = new Vector2(isRight ? 1.0f : 0.0f, messageTransform.pivot.y);
        speechBubbles.ForEach((RectTransform speechBubble) => speechBubble.pivot = new Vector2(isRight ? 1.0f : 0.0f, speechBubble.pivot.y));
        messageLayout.childAlignment = isRight ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;
    }

    private void ShowMessageContent()
    {
        // contentToShow must already be set by a Bootstrap call.
        typingMessageParent.SetActive(false);
        contentMessageParent.SetActive(true);
        contentToShow.SetActive(true);
    }

    private void SetupMesssageContent(float typingDelay, bool isTextMesssage)
    {
        // Everything is hidden first, so that only the chosen content object is revealed later.
        DisableContentObjects();
        contentToShow = isTextMesssage ? textMessage.gameObject : emojiParentLayout.gameObject;
        this.typingDelay = typingDelay;
    }

    private void DisableContentObjects()
    {
        typingMessageParent.SetActive(false);
        contentMessageParent.SetActive(false);
        textMessage.gameObject.SetActive(false);
        selfieMessage.gameObject.SetActive(false);
        emojiParentLayout.gameObject.SetActive(false);
    }
}
