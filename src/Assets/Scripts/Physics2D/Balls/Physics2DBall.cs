/*
 * Drives one pooled ball through its life: launch, free flight, capture inside a block, release
 * and fall, and return to a launcher or the pool. Launching resets every counter and effect, and
 * FixedUpdate then runs one branch chosen by flags in a fixed order: paused, going home, blob
 * movement, falling, or normal flight. In normal flight it keeps speed between 0.8 and 2 times the
 * launch speed, adds gravity when vertical motion stalls, and starts a speed trail after a
 * countdown. Bounce counts feed a stuck-ball check, and two notification observers add gravity and
 * pause or resume the ball.
 */
using System;
using SVGImporter;
using UnityEngine;

public sealed class Physics2DBall : MonoBehaviour
{
	private const float MaxManhattanRadiusFromCenter = 30f;

	private const float SpeedBoostVelocityMultiple = 1.2f;

	private const float MinLaunchVelocityMultiple = 0.8f;

	private const float MaxLaunchVelocityMultiple = 2f;

	public SimpleSpinner geo;

	public SVGAsset superPiffleSVG;

	public SimpleSpinner bomb;

	[Layer]
	public int launchLayer;

	[Layer]
	public int captureLayer;

	public int upgradeLevel;

	private Rigidbody2D myRigidBody;

	public Transform scalar;

	private bool rotateScalar;

	public SimpleAnimator scalarBounce;

	public SimpleAnimationScaleXYRelative scalarBounceScaleXY;

	public SimpleAnimationSVGSwap throwAnimationSwap;

	public Animator piffleBallEffectAnimator;

	/// <summary>
	/// Seconds of near-zero vertical speed left before gravity is raised; launching and every reset
	/// set it to 2.
	/// </summary>
	private float velocityCountdown = 5f;

	/// <summary>
	/// Seconds of flight before the gradual speed-up starts; launching sets 14.
	/// </summary>
	private float speedupCountdown;

	/// <summary>
	/// Seconds of flight before the trail and the one-time 1.2x boost; launching sets 6.
	/// </summary>
	private float trailCountdown;

	private float lastY;

	/// <summary>
	/// Running total that limits the gradual speed-up; it stops growing once it reaches 1.3.
	/// </summary>
	private float veloIncrease;

	/// <summary>
	/// Vertical speed smoothed over physics steps, used to detect a ball that has stopped moving up
	/// or down.
	/// </summary>
	public float lastYVelo;

	public bool increaseSpeedOverTime;

	private float blobRotationSpeed;

	private float blobMovementSpeed;

	private Vector3 blobMovementDestination;

	public BallLauncher theLauncher;

	private CircleCollider2D myCollider;

	public SimpleAnimator roller;

	public int powerup;

	public int launchSequence = -1;

	private BallType ballType = BallType.standard;

	/// <summary>
	/// Speed given at launch; it sets the allowed speed band, and while it is -1 no limit is
	/// applied.
	/// </summary>
	private float launchVelocity = -1f;

	[Header("Effects")]
	public PiffleBallEffects piffleBallEffects;

	public GameObject speedTrail;

	/// <summary>
	/// Velocity saved when a pause starts and restored when it ends.
	/// </summary>
	private Vector2 currentVelocity = Vector2.zero;

	private bool ballIsPaused;

	private bool goingHome;

	private bool doBlobMovement;

	private bool isFalling;

	private const int RandomizeInsertThreshold = 50;

	private const int LowMovementCheckThreshold = 600;

	private bool hasMadeMovementCheck;

	private Vector3 prevBouncePosition;

	/// <summary>
	/// Backing field of bounceCount; the property setter runs the stuck-ball check on every
	/// assignment.
	/// </summary>
	private int _bounceCount;

	public BallType BallType
	{
		get
		{
			return this.ballType;
		}
		set
		{
			this.ballType = value;
			// Caches the name so callers can read it without converting the enum each time.
			this.BallTypeString = value.ToString();
		}
	}

	public bool ballWasCaptured { get; private set; }

	public string BallTypeString { get; private set; }

	public int bounceCount
	{
		get
		{
			return this._bounceCount;
		}
		set
		{
			this._bounceCount = value;
			// Runs on every assignment, including the reset to 0 at launch, which does nothing
			// because the check needs a count above zero.
			this.checkIfBlockIsStuck();
		}
	}

	private void Start()
	{
		// Layer 0 counts as "not set in the inspector", so the ball would fly and be captured on
		// the default layer.
		if (this.launchLayer == 0)
		{
			MDebug.LogError("[Physics2DBall] launchLayer has not been correctly set", null);
		}
		if (this.captureLayer == 0)
		{
			MDebug.LogError("[Physics2DBall] captureLayer has not been correctly set", null);
		}
		// Both observers are removed in OnDestroy, and each is keyed by this game object.
		NotificationServer.instance.addObserver(base.gameObject, "BallsShouldIncreaseGravity", new Action(this.increaseGravity));
		NotificationServer.instance.addObserver(base.gameObject, "GameplayShouldPause", new Action<object>(this.pauseBalls));
		if (this.myRigidBody == null)
		{
			this.myRigidBody = base.gameObject.GetComponent<Rigidbody2D>();
		}
	}

	private void OnDestroy()
	{
		NotificationServer.instance.removeObserver(base.gameObject, "BallsShouldIncreaseGravity");
		NotificationServer.instance.removeObserver(base.gameObject, "GameplayShouldPause");
	}

	/// <summary>
	/// Slides the ball to homePosition over time and then hands it to returnAction. A call on an
	/// inactive ball or on a ball already going home is ignored, so returnAction runs at most once
	/// per trip.
	/// </summary>
	public void goHome(Vector3 homePosition, float time, Action<Physics2DBall> returnAction)
	{
		MDebug.LogBlue("GO HOME BALL! " + base.gameObject.activeInHierarchy + " " + base.GetHashCode(), null);
		if (!base.gameObject.activeInHierarchy)
		{
			MDebug.LogGreen("BALL IS NOT ACTIVE IN HIERARCHY!!", null);
			return;
		}
		if (this.goingHome)
		{
			return;
		}
		this.goingHome = true;
		// Stops coroutines already running on this component and clears the capture and fall
		// states, so nothing else moves the ball during the slide.
		base.StopAllCoroutines();
		this.doBlobMovement = false;
		this.isFalling = false;
		Vector3 startPosition = base.transform.position;
		// A kinematic body is not moved by gravity or velocity, so only the lerp sets the
		// position.
		this.myRigidBody.isKinematic = true;
		AnimationHelper.lerpMe(this, time, delegate(float lerpValue)
		{
			base.transform.position = Vector3.Lerp(startPosition, homePosition, lerpValue);
		}, delegate
		{
			// Snaps to the exact target, so rounding in the last lerp step leaves no gap.
			base.transform.position = homePosition;
			this.goingHome = false;
			this.stopAnyEffects();
			returnAction(this);
		});
	}

	public void startPowerupEffect()
	{
		if (this.piffleBallEffectAnimator != null)
		{
			this.piffleBallEffectAnimator.CrossFade("PiffleBall_Powerup", 0.05f);
			this.piffleBallEffectAnimator.SetBool("powerUp", true);
		}
		else
		{
			MDebug.LogError("[Physics2DBall] startPowerupEffect - Failed to get the Animator for ball of type: " + this.ballType, null);
		}
		// Runs even when the animator is missing, so the electric effect still shows.
		this.piffleBallEffects.incrementElectricChargeEffects();
	}

	public void startRandomizerEffect()
	{
		if (this.piffleBallEffectAnimator != null)
		{
			this.piffleBallEffectAnimator.CrossFade("PiffleBall_Randomized", 0.05f);
			this.piffleBallEffectAnimator.SetBool("ranomdizer", true);
		}
		else
		{
			MDebug.LogError("[Physics2DBall] startPowerupEffect - Failed to get the Animator for ball of type: " + this.ballType, null);
		}
		this.piffleBallEffects.randomizerParticleEffect.gameObject.SetActive(true);
	}

	public int damageAmount()
	{
		// Ball type number plus powerups picked up; launching sets upgradeLevel from the type and
		// clears powerup, so a type with value 1 and 2 powerups deals 3.
		return this.upgradeLevel + this.powerup;
	}

	/// <summary>
	/// Puts the ball back into flight: it turns the collider and object on, moves to the launch
	/// layer and sets velocity to the unit direction times velocity, with gravity 0. It then resets
	/// every timer, counter and state flag, and clears the previous run's visuals.
	/// </summary>
	public void launchFrom(Vector3 position, Vector3 direction, float velocity, BallLauncher launcher)
	{
		this.theLauncher = launcher;
		this.launchVelocity = velocity;
		if (this.myRigidBody == null)
		{
			this.myRigidBody = base.gameObject.GetComponent<Rigidbody2D>();
		}
		if (this.myCollider == null)
		{
			this.myCollider = base.GetComponent<CircleCollider2D>();
		}
		this.myCollider.enabled = true;
		base.gameObject.SetActive(true);
		// Called after SetActive(true) because slowRoll does nothing on an inactive object.
		this.slowRoll(false);
		base.StopAllCoroutines();
		base.gameObject.layer = this.launchLayer;
		this.upgradeLevel = (int)this.BallType;
		base.transform.position = position;
		this.myRigidBody.isKinematic = false;
		this.myRigidBody.gravityScale = 0f;
		this.myRigidBody.velocity = direction.normalized * velocity;
		this.velocityCountdown = 2f;
		this.speedupCountdown = 14f;
		this.trailCountdown = 6f;
		this.veloIncrease = 0f;
		// Set through the property, so the stuck-ball state starts fresh with hasMadeMovementCheck
		// cleared on the next line.
		this.bounceCount = 0;
		this.hasMadeMovementCheck = false;
		this.powerup = 0;
		this.ballIsPaused = false;
		this.doBlobMovement = false;
		this.ballWasCaptured = false;
		this.isFalling = false;
		// The effects are cleared after the type visuals are set, and stopAnyEffects turns
		// rotateScalar off, so rotateScalar must be turned on last.
		this.applyBallType();
		this.stopAnyEffects();
		this.scalar.localPosition = Vector3.zero;
		this.geo.transform.localPosition = Vector3.zero;
		this.bomb.transform.localPosition = Vector3.zero;
		this.geo.transform.localEulerAngles = Vector3.zero;
		this.spin(true);
		this.rotateScalar = true;
	}

	/// <summary>
	/// Called on every bounceCount change. Every 50th bounce waits 0.1 to 0.5 seconds and then, if
	/// the ball's grid cell has no block, inserts a randomizer block there to knock the ball off
	/// its path. From bounce 600 onward, each bounce compares the position with the one from the
	/// previous bounce and returns the ball as rogue if it moved less than one block size.
	/// </summary>
	private void checkIfBlockIsStuck()
	{
		if (this._bounceCount > 0)
		{
			if (this._bounceCount % 50 == 0)
			{
				AnimationHelper.playAfterDelay(this, UnityEngine.Random.Range(0.1f, 0.5f), delegate
				{
					Vector2i vector2i = SingletonMono<PlaytimeOverseer>.instance.levelBuilder.blockPositionFromWorldPosition(base.transform.position);
					if (!SingletonMono<PlaytimeOverseer>.instance.levelBuilder.blockAtPositionUsingPhysics(vector2i))
					{
						SingletonMono<PlaytimeOverseer>.instance.levelBuilder.instantInsertBlockAt(BlockType.randomizer, 1, vector2i.y, vector2i.x, false);
					}
				});
			}
			if (this._bounceCount >= 600)
			{
				// At bounce 600 no earlier position exists, so this bounce only records one; the
				// comparison starts at bounce 601.
				if (this.hasMadeMovementCheck)
				{
					float distanceSinceLastBounce = Vector3.Distance(base.transform.position, this.prevBouncePosition);
					if (distanceSinceLastBounce < SingletonMono<PlaytimeOverseer>.instance.levelBuilder.blockSize)
					{
						MDebug.LogError(string.Format("[Physics2DBall] piffle travelled less than a block size [{0}] since last bounce. bounce count = [{1}] Returning the ball now", distanceSinceLastBounce, this._bounceCount), null);
						SingletonMono<PlaytimeOverseer>.instance.returnRogueBall(this);
					}
				}
				this.prevBouncePosition = base.transform.position;
				this.hasMadeMovementCheck = true;
			}
		}
	}

	private void OnCollisionEnter2D(Collision2D collisionObject)
	{
		// Bounce visuals stay off until launch turns rotateScalar on, and bombs never get them.
		if (!this.rotateScalar || this.BallType == BallType.bomb)
		{
			return;
		}
		// The scale is reset first so a bounce that starts while the previous one is still playing
		// begins at full size.
		this.scalar.localScale = Vector3.one;
		this.scalarBounceScaleXY.SetInitialScale(Vector3.one);
		BlockController hitBlock = collisionObject.transform.GetComponentInParent<BlockController>();
		if (this.BallType == BallType.super)
		{
			if (hitBlock != null)
			{
				this.piffleBallEffectAnimator.SetTrigger("superPiffleHit");
			}
		}
		else
		{
			this.scalarBounce.goForward(delegate
			{
				this.scalar.localScale = Vector3.one;
			});
		}
	}

	public void showMagnetTrail()
	{
		// At 0 the trail does not start on this step, because the check needs a negative value;
		// the next FixedUpdate counts below zero and triggers it.
		this.trailCountdown = 0f;
		if (!this.ballWasCaptured)
		{
			this.piffleBallEffects.speedParticlesEffects.gameObject.SetActive(true);
		}
	}

	public void applyBallType()
	{
		// Standard and super balls share the geo spinner, and bombs use their own object.
		this.geo.gameObject.SetActive(this.BallType == BallType.standard || this.BallType == BallType.super);
		this.bomb.gameObject.SetActive(this.BallType == BallType.bomb);
		if (this.BallType == BallType.standard && this.geo.svgRenderer() != null)
		{
			// A standard ball takes the crafted skin and does not spin, and the super ball uses
			// its own art and spins at 360.
			this.geo.svgRenderer().vectorGraphics = SingletonMono<CraftingController>.instance.currentPiffleSVG();
			this.throwAnimationSwap.defaultSVGImage = SingletonMono<CraftingController>.instance.currentPiffleThrownSVG();
			this.throwAnimationSwap.swapSVGImage = SingletonMono<CraftingController>.instance.currentPiffleHitSVG();
			this.geo.speed = 0f;
		}
		if (this.BallType == BallType.super && this.geo.svgRenderer() != null)
		{
			this.geo.svgRenderer().vectorGraphics = this.superPiffleSVG;
			this.geo.speed = 360f;
		}
	}

	private void spin(bool doSpin)
	{
		this.geo.enabled = doSpin;
	}

	/// <summary>
	/// Adds 0.02 to gravityScale for each call, from the notification or from the stall timer in
	/// FixedUpdate. Paused or captured balls are skipped, so their gravity does not build up.
	/// </summary>
	private void increaseGravity()
	{
		if (this.ballIsPaused || this.doBlobMovement)
		{
			return;
		}
		if (this.myRigidBody == null)
		{
			this.myRigidBody = base.gameObject.GetComponent<Rigidbody2D>();
		}
		this.myRigidBody.gravityScale += 0.02f;
	}

	private void FixedUpdate()
	{
		// These early exits are ordered: pause and the slide home freeze all logic, capture runs
		// only the blob drift, and a falling ball is left to gravity with no speed limits or
		// out-of-bounds check.
		if (this.ballIsPaused)
		{
			return;
		}
		if (this.goingHome)
		{
			return;
		}
		if (this.doBlobMovement)
		{
			this.blobMovement();
			return;
		}
		if (this.isFalling)
		{
			return;
		}
		// Unity returns the fixed step from Time.deltaTime inside FixedUpdate, so this is speed in
		// units per second; the 0.1 lerp then smooths it over about ten steps.
		float yVelocity = (base.transform.position.y - this.lastY) / Time.deltaTime;
		this.lastY = base.transform.position.y;
		this.lastYVelo = Mathf.Lerp(this.lastYVelo, yVelocity, 0.1f);
		// If the smoothed vertical speed stays under 0.01 for 2 seconds, gravity goes up by one
		// step and the timer restarts, so a ball sliding sideways slowly gains gravity until it
		// falls.
		if (Mathf.Abs(this.lastYVelo) < 0.01f)
		{
			this.velocityCountdown -= Time.deltaTime;
			if (this.velocityCountdown < 0f)
			{
				this.increaseGravity();
				this.velocityCountdown = 2f;
			}
		}
		else
		{
			this.velocityCountdown = 2f;
		}
		if (this.increaseSpeedOverTime)
		{
			// After 14 seconds each step multiplies velocity by 1 + fixedDeltaTime/2, about 1.01
			// at 0.02. veloIncrease gains dt/20 per step, so the speed-up lasts about 26 seconds
			// of physics time, and the 2x clamp below still applies.
			if (this.speedupCountdown < 0f && this.veloIncrease < 1.3f)
			{
				this.veloIncrease += Time.deltaTime / 20f;
				Vector3 velocity = this.myRigidBody.velocity + this.myRigidBody.velocity * Time.fixedDeltaTime / 2f;
				this.myRigidBody.velocity = velocity;
			}
			else
			{
				this.speedupCountdown -= Time.deltaTime;
			}
		}
		// The boost fires once, because the trail's own active state is the guard; a captured ball
		// gets the particles and boost without the trail.
		if (this.trailCountdown < 0f && !this.piffleBallEffects.theTrail.gameObject.activeSelf)
		{
			if (!this.ballWasCaptured)
			{
				this.piffleBallEffects.activateTrail(true, false);
			}
			this.piffleBallEffects.heroParticlesEffects.gameObject.SetActive(true);
			Vector3 velocity2 = this.myRigidBody.velocity * 1.2f;
			this.myRigidBody.velocity = velocity2;
			SoundController.playSoundEvent("EVENT_Ball_Accelerate", null);
		}
		else
		{
			this.trailCountdown -= Time.deltaTime;
		}
		float magnitude = this.myRigidBody.velocity.magnitude;
		// The speed band comes from launchVelocity. With 10, anything over 20 is cut to 20, and
		// anything under 8 is raised to 12 with the trail or 10 without it.
		if (this.launchVelocity > 0f && magnitude > this.launchVelocity * 2f)
		{
			this.myRigidBody.velocity = this.myRigidBody.velocity.normalized * (this.launchVelocity * 2f);
		}
		else if (this.launchVelocity > 0f && magnitude < this.launchVelocity * 0.8f)
		{
			if (this.piffleBallEffects.theTrail.gameObject.activeSelf)
			{
				this.myRigidBody.velocity = this.myRigidBody.velocity.normalized * (this.launchVelocity * 1.2f);
			}
			else
			{
				this.myRigidBody.velocity = this.myRigidBody.velocity.normalized * this.launchVelocity;
			}
		}
		if (this.rotateScalar && this.BallType != BallType.bomb)
		{
			this.rotateScalarTowardsDirection();
		}
		// Uses the absolute sum of x and y: (20, 15) sums to 35 and is returned, while (40, -40)
		// sums to 0 and is not.
		float positionSum = Mathf.Abs(base.transform.position.x + base.transform.position.y);
		if (positionSum > 30f)
		{
			SingletonMono<PlaytimeOverseer>.instance.returnRogueBall(this);
		}
	}

	private void rotateScalarTowardsDirection()
	{
		// Rotating by the angle minus 90 degrees points the scalar's local up axis along the
		// velocity; velocity (1, 0) gives -90, which turns up to face right.
		Vector3 direction = this.myRigidBody.velocity.normalized;
		direction.z = 0f;
		float angleDegrees = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
		this.scalar.rotation = Quaternion.Euler(0f, 0f, angleDegrees - 90f);
	}

	public bool hasAccelerated()
	{
		return this.piffleBallEffects.theTrail.gameObject.activeSelf;
	}

	/// <summary>
	/// Clears bounce visuals, animator flags and the super-hit trigger. Animator.Update(0) applies
	/// the reset state at once, so a ball reused from the pool does not show one frame of its old
	/// effect.
	/// </summary>
	private void stopAnyEffects()
	{
		this.resetScalar();
		this.piffleBallEffectAnimator.SetBool("powerUp", false);
		this.piffleBallEffectAnimator.SetBool("ranomdizer", false);
		this.piffleBallEffectAnimator.ResetTrigger("superPiffleHit");
		this.resetSuperPiffleTrigger();
		this.piffleBallEffectAnimator.CrossFade("PiffleBall_Reset", 0.1f);
		this.piffleBallEffectAnimator.Update(0f);
		this.piffleBallEffects.reset();
	}

	public void resetSuperPiffleTrigger()
	{
		this.piffleBallEffectAnimator.ResetTrigger("superPiffleHit");
	}

	private void resetScalar()
	{
		this.rotateScalar = false;
		this.scalar.localScale = Vector3.one;
		this.scalar.localEulerAngles = Vector3.zero;
		this.scalarBounce.stop();
	}

	/// <summary>
	/// Stops coroutines, the roll and the capture drift, but leaves position, effects and active
	/// state as they are.
	/// </summary>
	public void prepareToEnterPool()
	{
		base.StopAllCoroutines();
		this.slowRoll(false);
		this.doBlobMovement = false;
	}

	public void goToThePool()
	{
		this.prepareToEnterPool();
		this.stopAnyEffects();
		base.gameObject.SetActive(false);
	}

	/// <summary>
	/// Slides the ball to target's x over time, keeping the ball's starting y and z, and recenters
	/// the visible spinner within the ball. It then deactivates the object. Target's x is read on
	/// every step, so a moving target is followed.
	/// </summary>
	public void getThyselfTo(Transform target, float time)
	{
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		this.prepareToEnterPool();
		Vector3 startposition = base.transform.position;
		Vector3 endPosition;
		endPosition = target.position;
		SimpleSpinner activeBall = this.activeBallSpinner();
		Vector3 ballStart = activeBall.transform.localPosition;
		Vector3 ballEnd = Vector3.zero;
		AnimationHelper.lerpMe(this, time, delegate(float lerpValue)
		{
			// endPosition takes the current y and z, which the lerp leaves at their starting
			// values, so only x changes.
			endPosition = base.transform.position;
			endPosition.x = target.position.x;
			base.transform.position = Vector3.Lerp(startposition, endPosition, lerpValue);
			activeBall.transform.localPosition = Vector3.Lerp(ballStart, ballEnd, lerpValue);
		}, delegate
		{
			endPosition = base.transform.position;
			endPosition.x = target.position.x;
			base.transform.position = endPosition;
			activeBall.transform.localPosition = ballEnd;
			base.gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// note must be a boxed bool, or the cast throws. Pausing saves the velocity and stops the
	/// ball, and resuming restores the saved velocity.
	/// </summary>
	public void pauseBalls(object note)
	{
		bool isPaused = (bool)note;
		this.ballIsPaused = isPaused;
		if (isPaused)
		{
			this.spin(false);
			this.currentVelocity = this.myRigidBody.velocity;
			this.myRigidBody.velocity = Vector2.zero;
		}
		else
		{
			this.spin(true);
			this.myRigidBody.velocity = this.currentVelocity;
		}
	}

	/// <summary>
	/// Keeps the speed but replaces the x part with a random value from -30 to 30 before scaling
	/// back. For example (0, 5) with x = 5 becomes about (3.54, 3.54), so the new heading usually
	/// leans strongly sideways. A stopped ball stays stopped.
	/// </summary>
	public void randomizeVelocityVector()
	{
		Vector2 velocity = this.myRigidBody.velocity;
		float magnitude = velocity.magnitude;
		velocity.x = UnityEngine.Random.Range(-30f, 30f);
		velocity = velocity.normalized * magnitude;
		this.myRigidBody.velocity = velocity;
	}

	/// <summary>
	/// Turns the heading 65% of the way toward direction without changing speed. For example, (1,
	/// 0) turned toward (0, 1) blends to (0.35, 0.65), which normalizes to about (0.47, 0.88).
	/// </summary>
	public void boostVelocityInDirection(Vector2 direction)
	{
		Vector2 velocity = this.myRigidBody.velocity;
		float magnitude = velocity.magnitude;
		velocity = Vector2.Lerp(velocity.normalized, direction.normalized, 0.65f).normalized * magnitude;
		this.myRigidBody.velocity = velocity;
	}

	/// <summary>
	/// Stops the ball inside a block: it zeroes velocity, moves to the capture layer, stops
	/// spinning, hides the trail and drifts toward blockPosition. FixedUpdate then only runs
	/// blobMovement until uncapture.
	/// </summary>
	public void captured(Vector3 blockPosition, BlockType blockType)
	{
		this.ballWasCaptured = true;
		this.myRigidBody.velocity = Vector2.zero;
		base.gameObject.layer = this.captureLayer;
		this.spin(false);
		this.piffleBallEffects.activateTrail(false, false);
		this.startBlobMovement(blockPosition);
		this.piffleBallEffects.activateCaptureBubble(blockType == BlockType.ooze);
	}

	private void startBlobMovement(Vector3 blockPos)
	{
		// A ball already sliding home ignores capture, so the two movements never run together.
		if (this.goingHome)
		{
			return;
		}
		this.doBlobMovement = true;
		this.blobRotationSpeed = UnityEngine.Random.Range(-20f, 20f);
		this.blobMovementSpeed = UnityEngine.Random.Range(0.35f, 0.7f);
		this.blobMovementDestination = blockPos;
	}

	private void blobMovement()
	{
		// Each step covers speed times dt of the remaining distance, about 0.7% to 1.4% at a 0.02
		// step, so the ball eases in and never reaches the block exactly. It also turns at up to
		// 20 degrees per second.
		base.transform.position = Vector3.Lerp(base.transform.position, this.blobMovementDestination, this.blobMovementSpeed * Time.deltaTime);
		base.transform.Rotate(new Vector3(0f, 0f, this.blobRotationSpeed * Time.deltaTime));
	}

	/// <summary>
	/// Releases a captured ball: it tells the launcher at once, then after delay sets gravity to 2,
	/// or 6 when delay is over 0.25, and switches to the falling state. An inactive object gets no
	/// delay.
	/// </summary>
	public void uncapture(float delay, BlockType blockType)
	{
		float gravityScale = 2f;
		if (delay > 0.25f)
		{
			gravityScale *= 3f;
		}
		// Stops a pending release or drift from an earlier call, so only this release sets the
		// gravity.
		base.StopAllCoroutines();
		this.theLauncher.ballWasUncaptured(this);
		if (!base.gameObject.activeInHierarchy)
		{
			delay = 0f;
		}
		AnimationHelper.playAfterDelay(this, delay, delegate
		{
			this.myRigidBody.gravityScale = gravityScale;
			this.doBlobMovement = false;
			this.isFalling = true;
		});
	}

	/// <summary>
	/// Does nothing on an inactive object. It always clears gravity, and the collider is off while
	/// rolling. Rolling plays the roller animation, clears effects and eases the visible spinner's
	/// z rotation to 0 over half a second; stopping moves the roller to the front.
	/// </summary>
	public void slowRoll(bool doRoll)
	{
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		if (this.myCollider == null)
		{
			this.myCollider = base.GetComponent<CircleCollider2D>();
		}
		if (this.myRigidBody == null)
		{
			this.myRigidBody = base.gameObject.GetComponent<Rigidbody2D>();
		}
		this.myRigidBody.gravityScale = 0f;
		this.myCollider.enabled = !doRoll;
		if (doRoll)
		{
			SimpleSpinner activeBall = this.activeBallSpinner();
			this.roller.goForward(null);
			this.stopAnyEffects();
			Vector3 oilers = activeBall.transform.localEulerAngles;
			float startZ = oilers.z;
			AnimationHelper.lerpMe(this, 0.5f, delegate(float lerpValue)
			{
				oilers.z = Mathf.Lerp(startZ, 0f, lerpValue);
				activeBall.transform.localEulerAngles = oilers;
			}, delegate
			{
				oilers.z = 0f;
				activeBall.transform.localEulerAngles = oilers;
			});
		}
		else
		{
			this.roller.stopAndMoveToFront();
		}
	}

	public SimpleSpinner activeBallSpinner()
	{
		// Bombs have their own spinner, and every other type, super included, uses geo.
		switch (this.ballType)
		{
		case BallType.standard:
			return this.geo;
		case BallType.bomb:
			return this.bomb;
		default:
			return this.geo;
		}
	}
}
