/*
 * Shows a reward panel for a loadout box. The static entry point grants the reward through
 * PlaytimeOverseer first, then opens the panel with the amount and an optional completion. The
 * panel displays the amount and animates in. A tap pops it, and on the way out it either reverses
 * the animation or restarts it with the completion.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class LoadoutAwardPanel : MonoBehaviour
{
  public SimpleAnimator moveInAnimation;
  public RawImage particleQuad;
  public Text coinAmount;

  private Action completion;
  private bool debounce;

  /// <summary>
  /// The reward is granted before the panel appears, so closing the panel does not affect it.
  /// </summary>
  public static void awardLoadoutBox(int amount, Action completion = null)
  {
    Dictionary<string, object> data = new Dictionary<string, object>();
    data["amount"] = amount;
    data["action"] = completion;

    PlaytimeOverseer.instance.awardLoadoutBox(amount, false);
    MenuController.showUI("LoadoutAwardPanel", data);
  }

  public void setPanelContext(object context)
  {
    Dictionary<string, object> dictionary = context as Dictionary<string, object>;
    // The context must be a dictionary holding an int under "amount". The "action" value may be
    // null.
    int amount = (int)dictionary["amount"];
    this.completion = dictionary["action"] as Action;
    this.coinAmount.text = amount.ToString();
  }

  public void panelWillMoveIn()
  {
    this.moveInAnimation.moveToFront();
    this.debounce = false;
  }

  public void panelDidMoveIn()
  {
    this.moveInAnimation.goForward(null);
  }

  public void panelWillMoveOut()
  {
    if (this.completion == null)
    {
      this.moveInAnimation.goReverse(null);
    }
    else
    {
      // With a completion, the animation is restarted and handed the completion. Without one, it
      // is simply reversed.
      this.moveInAnimation.restartAnimation(false, this.completion);
    }
  }

  public void panelDidTap()
  {
    if (this.debounce)
    {
      return;
    }
    // The flag is reset in panelWillMoveIn, so only the first tap of each showing pops the UI.
    this.debounce = true;

    MenuController.popUI();
  }
}
