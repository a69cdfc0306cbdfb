/*
 * Spins a block's transform each frame unless the game is paused or a GameplayShouldPause note
 * says so. In uniform mode it copies GlobalSimpleSpinner's shared angle about its own axis.
 * Otherwise it turns by currentSpeed degrees per second, scaled by game speed and optionally by
 * the sign of its last horizontal move.
 */
using UnityEngine;

public sealed class BlockSpinner : MonoBehaviour
{
    public bool randomAxis;
    public bool randomSpeed;
    public bool directionBased;

    private Transform myTransform;
    private float currentSpeed;
    private float lastPosX = 0;
    public float speed = -10f;
    public float speedIncrease = 0.35f;
    public Vector3 axis = Vector3.forward;
    public bool uniformRotation = true;
    public bool randomStart = true;
    public bool spaceSelf = true;

    bool isSpinning = true;

    void Start()
    {
        myTransform = transform;

        if (randomAxis)
            axis = MightyRandom.onUnitSphere;

        if (randomSpeed)
            speed += MightyRandom.Range(speed * -0.1f, speed * 0.1f);

        if (randomStart)
            myTransform.Rotate(axis, MightyRandom.Range(0.0f, 360.0f));
    }


    void OnEnable()
    {
        // Every enable restarts from speed, which drops any earlier AdjustSpeed changes.
        currentSpeed = speed;
        
        isSpinning = true;

        NotificationServer.instance.addObserver(gameObject, "GameplayShouldPause", pauseSpinning);
    }


    void OnDisable()
    {
        NotificationServer.instance.removeObserver(gameObject, "GameplayShouldPause");
    }


    public void pauseSpinning(object note)
    {
        bool paused = (bool)note;
        isSpinning = !paused;
    }

    void Update()
    {
        if (GameStateController.gameIsPaused)
            return;

        if (!isSpinning)
            return;

        var spaceSelfMethod = (spaceSelf) ? Space.Self : Space.World;

        if (uniformRotation)
        {
            float rotationAmount = SingletonMono<GlobalSimpleSpinner>.instance.GetCurrentRotation();
            myTransform.rotation = Quaternion.AngleAxis(rotationAmount, axis);
        }
        else 
        {
            myTransform.Rotate(axis, (currentSpeed * Time.deltaTime * GameStateController.gameSpeed) * direction(), spaceSelfMethod);
        }
    }
        

    public void AdjustSpeed(bool increase)
    {
        // With the default 0.35, an increase multiplies currentSpeed by 0.35 and a decrease by
        // 1.65.
        if (increase)
            currentSpeed *= speedIncrease;
        else
            currentSpeed *= (2.0f - speedIncrease);
    }


    private float direction ()
    {
        if (!directionBased) return 1;

        // Returns +1 only after a rightward move since the last call; no movement gives -1, and
        // the first call measures from x = 0.
        var diff = transform.position.x - lastPosX;
        lastPosX = transform.position.x;
        if (diff > 0)
            diff = 1;
        else
            diff = -1;
        return diff;
    }
}
