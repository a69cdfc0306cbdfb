using UnityEngine;

// ----------------------------------------------
// Achievement for counting a notification that the game posts
// (a mallet used, a row cleared, a chest opened ...)
// It is config based, as the boost and block type counters are
// ----------------------------------------------

public sealed class AchievementHandlerCountNotifications : AchievementHandler
{
  // What achievement behaviour key?
  [Header("Configuration")]
  public string notificationBehaviourKey;

  public string notificationName;

  // When set, only a note that reads this counts (the chest's BoxType)
  public string noteFilter;

  public override string behaviourKey()
  {
    if (string.IsNullOrEmpty(notificationBehaviourKey))
    {
      UnityEngine.Debug.LogError("[AchievementHandlerCountNotifications] undefined behaviour key on notification counter achievement!");
    }

    return notificationBehaviourKey;
  }

  protected override void startCheckingForProgress()
  {
    NotificationServer.instance.addObserver(this.gameObject, notificationName, notificationWasPosted);
  }

  protected override void stopCheckingForProgress()
  {
    NotificationServer.instance.removeObserver(this.gameObject, notificationName);
  }

  private void notificationWasPosted(object note)
  {
    if (!string.IsNullOrEmpty(noteFilter) && (note == null || !string.Equals(note.ToString(), noteFilter, System.StringComparison.OrdinalIgnoreCase)))
    {
      return;
    }

    // a count in the note (rows cleared at once) adds that many
    incrementCounter(note is int ? (int)note : 1);
  }
}
