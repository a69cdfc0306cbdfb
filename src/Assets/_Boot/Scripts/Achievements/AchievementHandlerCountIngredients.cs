/*
 * Adds the amount carried by each "IngredientAwarded" notification, so one notification can
 * advance progress by more than one.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

public sealed class AchievementHandlerCountIngredients : AchievementHandler
{
  public override string behaviourKey()
  {
    return "CountIngredients";
  }
  
  protected override void startCheckingForProgress()
  {
    NotificationServer.instance.addObserver(this.gameObject, "IngredientAwarded", ingredientAwarded);
  }

  protected override void stopCheckingForProgress()
  {
    NotificationServer.instance.removeObserver(this.gameObject, "IngredientAwarded");
  }

  private void ingredientAwarded(object note)
  {
    // The payload must be a boxed int, otherwise this cast throws.
    int amount = (int) note;
    incrementCounter(amount);
  }
}
