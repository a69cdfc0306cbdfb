/*
 * Fills a Text component with the localized string for key and the current font. It refreshes
 * whenever the object is enabled and on each language change notification. For right-to-left
 * languages it waits briefly for layout, then reverses the line order.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public sealed class LocalizedUIText : MonoBehaviour
{
  private Text myText;
  public string key = "game title";
  
  private void Start()
  {
    // The observer is added in Start and removed in OnDestroy, so it is only registered once per
    // object.
    NotificationServer.instance.addObserver(gameObject, "LanguageDidUpdateNotification", updateText);
  }
  
  private void OnEnable()
  {
    updateText();
  }
  
  private void OnDestroy() 
  {
    NotificationServer.instance.removeObserver(gameObject, "LanguageDidUpdateNotification");
  }
  
  public void updateText()
  {
    if (LocalizationController.instance == null)
    {
      return;
    }
    
    // Before a language is chosen, the text is left as it is.
    if (!LocalizationController.instance.languageHasBeenSet)
    {
      return;
    }
    
    // Cancels a pending right-to-left flip that would otherwise overwrite this newer text.
    StopAllCoroutines();
    
    if (myText == null)
    {
      myText = GetComponent<Text>();
    }
    
    string myContent = LocalizationController.stringForKey(key);
    if (myContent == null)
    {
      // A missing key is shown visibly as "NOT FOUND: " plus the key.
      myText.text = "NOT FOUND: " + key;
    }
    else
    {
      myText.text = myContent;
    }
    
    myText.font = LocalizationController.currentFont();

    if (LocalizationController.layoutDirection() == TextLayoutDirection.rightToLeft)
    {
      // For right to left text, simulate it by 
      // flipping the text, line by line
      AnimationHelper.playAfterDelay(this, 0.1f, () =>
      {
        string original = myContent;
    
        int finalOffset = original.Length;
        StringBuilder builder = new StringBuilder();
        for (int i = myText.cachedTextGenerator.lineCount - 1;
          i >= 0;
          i--)
        {
          int offset = myText.cachedTextGenerator.lines[i].startCharIdx;
          builder.Append(original.Substring(offset, finalOffset - offset));
      
          if (i > 0)
          {
            builder.Append("\n");
          }
      
          finalOffset = offset;
        }
    
        myText.text = builder.ToString();
        // Sucessfully tricked the UI text into rendering
        // the lines in reversed order /_ o_)
      });
    }
  }
}
