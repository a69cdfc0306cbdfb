/*
 * Turns a screen-space drag into a launch angle for the scene's BallLauncher. A drag starts with
 * beginDragAtPosition, which takes the angle at once, continues with dragAtPosition, which smooths
 * it, and ends with dragDidEnd, which may launch. Each angle goes to the launcher: a rejected one
 * cancels the aim animation and clears the arrow, while an accepted one plays the aim animation
 * and shows the arrow.
 */
using UnityEngine;

public class ForwardDragControl : MonoBehaviour
{
    protected BallLauncher ballLauncher;
    protected Vector3 ballScreenPosition;

    /// <summary>
    /// Blend factor for each drag step; reset replaces it with the environment value, whose default
    /// is 0.
    /// </summary>
    public float lowFrequencyDragValue = 0.75f;

    public float angleFromZeroCurrent
    {
        get; protected set;
    }

    public virtual void reset()
    {
        if (ballLauncher == null)
        {
            // Found lazily here or in setAngle; dragDidEnd and direct setDragAngle calls rely on
            // one of those having run first.
            ballLauncher = FindObjectOfType<BallLauncher>();
        }

        lowFrequencyDragValue = EnvironmentController.floatForKey("low frequency drag value", 0f);
        ballLauncher.reset();
    }

    public virtual void beginDragAtPosition(Vector3 position)
    {
        angleFromZeroCurrent = 0f;

        setAngle(position, true);

        NotificationServer.instance.postNotification("PlayerDragDidBegin");
    }
    
    /// <summary>
    /// Returns false if the drag was not successful because the angle would be too extreme
    /// </summary>
    public virtual bool dragAtPosition(Vector3 position)
    {
        return setAngle(position);
    }

    public virtual void dragDidEnd(bool launchBalls)
    {
        if (launchBalls)
        {
            clearArrow();
            ballLauncher.startBallLaunch();
        }
    }

    private bool setAngle(Vector3 screenPosition, bool immediate = false)
    {
        if (ballLauncher == null)
        {
            ballLauncher = FindObjectOfType<BallLauncher>();		
        }			
        ballScreenPosition = GameCamera.worldToScreenPoint(ballLauncher.transform.position);        

        // Example: a touch straight below the ball gives an offset of (0, d) with d positive, so
        // angleBetweenVector2 returns 90 and the angle is 180.
        var angle = angleBetweenVector2(Vector3.down, ballScreenPosition - screenPosition) + 90f;
        
        return setDragAngle(angle, immediate);
    }

    /// <summary>
    /// Returns false if the angle is rejected, because it's too extreme
    /// </summary>
    /// <param name="dragAngle"></param>
    /// <param name="immediate"></param>
    /// <returns></returns>
    public virtual bool setDragAngle(float dragAngle, bool immediate = false)
    {
        // With factor 0.75, moving from 10 toward 50 gives 40; beginDragAtPosition passes
        // immediate, so the first angle is taken as is.
        angleFromZeroCurrent = Mathf.LerpAngle(angleFromZeroCurrent, dragAngle, lowFrequencyDragValue);
        if (immediate)
        {
            angleFromZeroCurrent = dragAngle;
        }

        if (!ballLauncher.setArrowLaunchAngle(angleFromZeroCurrent))
        {
            SingletonMono<PlaytimeOverseer>.instance.cancelAimAnimation();
            clearArrow();
            return false;
        }

        SingletonMono<PlaytimeOverseer>.instance.aimAnimation();
        ballLauncher.showArrow();
        return true;
    }

    protected void clearArrow()
    {
        ballLauncher.clearArrow();
    }

    protected float angleBetweenVector2(Vector2 vec1, Vector2 vec2)
    {
        Vector2 diference = vec2 - vec1;
        // Vector2.Angle is unsigned, from 0 to 180, so the sign comes from whether vec2 lies below
        // vec1.
        float sign = (vec2.y < vec1.y) ? -1.0f : 1.0f;
        return Vector2.Angle(Vector2.right, diference) * sign;
    }
}
