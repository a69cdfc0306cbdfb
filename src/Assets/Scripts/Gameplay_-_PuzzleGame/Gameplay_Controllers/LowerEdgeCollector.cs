/*
 * Sits on the lower edge of the play area and handles whatever collides with it. Treasure is
 * awarded and its note shown, and debris goes back to its pool. Bomb balls explode, and every
 * other object is handed back to the ball launcher's pool. Setting doNotCollect turns all of this
 * off.
 */
using UnityEngine;

public class LowerEdgeCollector : MonoBehaviour
{
  private BallLauncher myLauncher;
  private BombThrower thrower;

  public bool doNotCollect = false;

  void Start()
  {
    // The launcher is found once at start. The bomb thrower is looked up only when the first bomb
    // arrives.
    this.myLauncher = FindObjectOfType<BallLauncher>();
  }

  void OnCollisionEnter2D(Collision2D collision)
  {
    if (doNotCollect)
    {
      return;
    }

    TreasureItem treasure = collision.gameObject.GetComponent<TreasureItem>();
    if (treasure != null)
    {
      treasure.awardTreasure();
      treasure.showNote();
      return;
    }

    DebrisItem debris = collision.gameObject.GetComponent<DebrisItem>();
    if (debris != null)
    {
      DebrisController.returnDebrisToPool(debris);
      return;
    }

    //Instead of return to pool, this can explode the bomb, and doesn't require a component.
    Physics2DBall ball = collision.gameObject.GetComponent<Physics2DBall>();
    if (ball != null && ball.BallType == BallType.bomb)
    {
      if (this.thrower == null)
      {
        this.thrower = FindObjectOfType<BombThrower>();
      }

      this.thrower.explodeBombBall(ball, ball.transform);

      return;
    }

    // This is the fallback for anything that is not treasure, debris or a bomb ball.
    this.myLauncher.returnToPool(collision);
  }
}
