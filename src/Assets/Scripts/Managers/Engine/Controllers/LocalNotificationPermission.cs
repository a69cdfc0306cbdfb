/*
 * Backs the notification permission panel. Yes and no record the player's answer with the
 * notification controller, while maybe records nothing. Every button pops the panel and then runs
 * the completion passed when the panel was shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class LocalNotificationPermission : MonoBehaviour
{
  private Action completion;

  public static void showNotificationPermissionPanel(Action complete = null)
  {
    MenuController.showUI("LocalNotificationPermission", complete);
  }

  public void setPanelContext(object thing)
  {
    // The context comes from showUI. Anything that is not an Action leaves completion null.
    this.completion = thing as Action;
  }

  public void yesButtonWasPressed()
  {
    LocalNotificationController.instance.notificationPermissionWasGiven();
    MenuController.popUI();
    if (this.completion != null)
    {
      this.completion();
    }
    // completion is cleared after running so it fires at most once per showing.
    this.completion = null;
  }

  public void noButtonWasPressed()
  {
    LocalNotificationController.instance.userDeclined();
    MenuController.popUI();

    if (this.completion != null)
    {
      this.completion();
    }
    this.completion = null;
  }

  public void maybeButtonWasPressed()
  {
    MenuController.popUI();

    if (this.completion != null)
    {
      this.completion();
    }
    this.completion = null;
  }
}
