/*
 * Slides a block's target horizontally each frame and reverses when a box test at the next
 * position finds more than one collider in collisionMask. Bootstrap runs on enable, or from Update
 * whenever hasBootstrapped is false. It randomizes direction, resets speed and subscribes to
 * GameplayShouldPause. Movement is skipped while force-killed, while DocBlockController is
 * visiting a level, while the parent BlockController polymorphs, or during row-advance animation.
 * Position goes through the Rigidbody2D when the target has one.
 */
using UnityEngine;

public sealed class BlockSlider : MonoBehaviour
{
    public LayerMask collisionMask;
    public Transform target;
    public ParticleSystem speedTrail;
    public GameObject svgObject;
    public bool rotateSVG;

    private bool hasBootstrapped = false;
    private Rigidbody2D targetRigidbody;
    public float radius;    //In Unity units, should be about 1/2 of the width
	float svgRotationAngle = 0;

    public Vector2 sizeVector = new Vector2(2.5f, 1.0f);

    public float baseSpeed = 1.0f;
    public float directionalSpeedModifier = 1.0f;
    public bool speedModifiedInReverse = true;
    public float speedIncrease = 1.2f;
    public float maxMoveDistancePerFrame = 1.0f;

    public float baseParticleSpeed = 3.0f;

    float direction = 1.0f;
    bool isSliding = true;

    float incrementedSpeed;
    float finalSpeed;
    float speedModifier = 1.0f;

    bool hasBeenForceKilled = false;

    BlockController controller;
    DocBlockController docBlock;

    /// <summary>
    /// Two slots are enough, because the test only needs to know whether more than one collider
    /// overlaps.
    /// </summary>
    readonly Collider2D[] overlappingColliders = new Collider2D[2];



    void Start()
    {
        targetRigidbody = target.GetComponent<Rigidbody2D>();
    }


    void OnEnable()
    {
        if (!hasBootstrapped)
            Bootstrap();

        if (controller == null)
            controller = GetComponentInParent<BlockController>();
    }


    void OnDisable()
    {
        NotificationServer.instance.removeObserver(gameObject, "GameplayShouldPause");
        // Clearing the flag makes the next enable run Bootstrap again, which re-subscribes and
        // re-randomizes direction.
        hasBootstrapped = false;
    }

        
    void Bootstrap()
    {
        // Set a random initial direction
        if (MightyRandom.value > 0.5f)
        {
            direction = 1.0f;
        }
        else
        {
            direction = -1.0f;
        }

        isSliding = true;
        incrementedSpeed = baseSpeed;
        setSpeedModifier();
		svgRotationAngle = 0;
        hasBeenForceKilled = false;

        NotificationServer.instance.addObserver(gameObject, "GameplayShouldPause", pauseSliding);


        docBlock = SingletonMono<DocBlockController>.instance;


        hasBootstrapped = true;
    }


    public void pauseSliding(object note)
    {
        // The note must be a boxed bool. A pause stops only the move itself; Update still checks
        // overlaps, can reverse direction and still rotates the SVG.
        bool paused = (bool)note;
        isSliding = !paused;
    }


    void Update()
    {
        if (!hasBootstrapped)
            Bootstrap();
        
        if (hasBeenForceKilled)
            return;

        if (docBlock.IsVisitingLevel)
        {
            return;
        }

        if (controller.isActivelyPolymorphing)
            return;
        
        if (SingletonMono<PlaytimeOverseer>.instance.isRowAdvanceAnimating)
            return;
        
        Vector3 destinationPosition = target.position;

        // Speed is signed by direction; for example, direction -1, incrementedSpeed 2 and
        // speedModifier 0.5 give finalSpeed -1.
        finalSpeed = direction * incrementedSpeed * speedModifier;

        // The step is clamped per frame; for example, finalSpeed 30 at deltaTime 0.05 asks for 1.5
        // units but moves only 1.0 with the default limit.
        destinationPosition.x += Mathf.Clamp(finalSpeed * Time.deltaTime, -maxMoveDistancePerFrame, maxMoveDistancePerFrame);

		// A block more than 15 units from x = 0 is killed by dealing its remaining hit points, and
		// hasBeenForceKilled stops every later update.
		if (Mathf.Abs (destinationPosition.x) > 15.0f) {
			MDebug.LogError ("[BlockSlider] Block named '" + target.name + "' somehow escaped the playfield so I'm destroying it now. destinationPosition: " + destinationPosition, null);
			if (controller != null) {
				controller.damage(controller.currentHitPoints);
			}
			hasBeenForceKilled = true;
			return;
		}

        if (speedTrail != null && speedTrail.isPlaying)
        {
            var velocityOverLife = speedTrail.velocityOverLifetime;
            // Trail particles drift opposite to travel, scaled by the same speed factors as the
            // movement.
            velocityOverLife.x = incrementedSpeed * -direction * baseParticleSpeed * speedModifier;

            var emissionModule = speedTrail.emission;
            emissionModule.rateOverTimeMultiplier = incrementedSpeed;
        }

        int overlaps = Physics2D.OverlapBoxNonAlloc(destinationPosition, sizeVector, 0.0f, overlappingColliders, collisionMask);

        // On a second overlap the block reverses, restarts its trail and recomputes speedModifier,
        // then returns without moving or rotating this frame.
        if (overlaps > 1)
        {
            // Reverse direction when blocked
            direction *= -1.0f;

            // Reset particles
            if (speedTrail != null)
            {
                speedTrail.Stop();
                speedTrail.Play();
            }

            setSpeedModifier();
            return;
        }
        else if (isSliding)
        {
            // Perform actual player movement
            if (targetRigidbody != null)
            {
                targetRigidbody.MovePosition(destinationPosition);
            }
            else
            {
                target.position = destinationPosition;
            }
        }

        RotateSVG();
    }


    /// <summary>
    /// With speedIncrease 1.2, an increase multiplies by 1.2 and a decrease by 0.8, so one of each
    /// leaves 0.96 of the start.
    /// </summary>
    public void AdjustSpeed(bool increase)
    {
        if (increase)
            incrementedSpeed *= speedIncrease;
        else
            incrementedSpeed *= (2.0f - speedIncrease);
    }


    /// <summary>
    /// directionalSpeedModifier applies to leftward motion when speedModifiedInReverse is set and
    /// to rightward motion otherwise; the other direction keeps 1.
    /// </summary>
    void setSpeedModifier()
    {
        speedModifier = 1.0f;

        // Set speed multiplier for left-ward movement by default
        if (direction < 0.0f && speedModifiedInReverse)
            speedModifier = directionalSpeedModifier;

        // Set speed multiplier for right-ward movement if modified speed if selected
        if (direction > 0.0f && !speedModifiedInReverse)
            speedModifier = directionalSpeedModifier;
    }


    void RotateSVG()
    {
        if (!rotateSVG) return;

        if (svgObject == null) {
            MDebug.LogError("Block SVG has not been hooked up for rotation");
            return;
        }

        // Each frame the angle drops by finalSpeed / radius degrees, not scaled by deltaTime, so
        // rightward motion turns the SVG clockwise about Z.
        svgRotationAngle -= finalSpeed / radius;
        svgObject.transform.rotation = Quaternion.AngleAxis(svgRotationAngle, Vector3.forward);
    }
    
}
