/// <summary>
/// Animates a Transform's localScale as a springy two-phase tween, in three variants. A pop
/// overshoots to localScale * scale and returns. A shrink overshoots and then collapses to a
/// near-zero scale. A grow starts small, overshoots, and settles at the scale the item had when
/// called. The static itemsPopping dictionary works as a per-transform lock: each method returns
/// false while the transform is already animating, marks it when starting, and unmarks it in the
/// final callback just before invoking complete. The second tween is started from the first tween's
/// completion delegate, so the phases always run in sequence.
/// </summary>
public sealed class BoingPopper
{
	public BoingPopper()
	{
	}

	public static bool boingPop(UnityEngine.Transform theItem, float scale = 1.3f, float time = 0.25f, System.Action complete = null)
	{
		if (BoingPopper.itemsPopping.ContainsKey(theItem))
		{
			return false;
		}
		// The transform is claimed before any tween starts, so a second call on the same frame is
		// rejected by the check above.
		BoingPopper.itemsPopping[theItem] = true;
		UnityEngine.Vector3 startScale = theItem.localScale;
		// Example: a localScale of (1,1,1) with the default scale 1.3 peaks at (1.3,1.3,1.3).
		UnityEngine.Vector3 midScale = startScale * scale;
		// The time is split evenly between the two phases; the default 0.25 gives 0.125 up and
		// 0.125 back down.
		AnimationHelper.lerpMe(SingletonMono<AnimationHelper>.instance, time / 2f, SingletonMono<AnimationHelper>.instance.easeInEaseOut, delegate(float lerpValue)
		{
			theItem.localScale = UnityEngine.Vector3.Lerp(startScale, midScale, lerpValue);
		}, delegate
		{
			AnimationHelper.lerpMe(SingletonMono<AnimationHelper>.instance, time / 2f, SingletonMono<AnimationHelper>.instance.easeInEaseOut, delegate(float lerpValue)
			{
				theItem.localScale = UnityEngine.Vector3.Lerp(midScale, startScale, lerpValue);
			}, delegate
			{
				// Assigns the exact start scale, so the item rests there whatever value the last
				// lerp step produced.
				theItem.localScale = startScale;
				// Releases the lock before complete runs, so the callback can start another boing
				// on the same item.
				BoingPopper.itemsPopping.Remove(theItem);
				if (complete != null)
				{
					complete();
				}
			});
		});
		return true;
	}

	public static bool boingShrink(UnityEngine.Transform theItem, float scale = 1.3f, float time = 0.25f, System.Action complete = null)
	{
		if (BoingPopper.itemsPopping.ContainsKey(theItem))
		{
			return false;
		}
		BoingPopper.itemsPopping[theItem] = true;
		UnityEngine.Vector3 startScale = theItem.localScale;
		UnityEngine.Vector3 midScale = startScale * scale;
		// Shrink ends at a tiny non-zero scale, 0.001 on every axis, rather than exactly zero.
		UnityEngine.Vector3 endScale = UnityEngine.Vector3.one * 0.001f;
		// One third of the time goes to the overshoot and two thirds to the collapse; the default
		// 0.25 gives about 0.083 and 0.167.
		AnimationHelper.lerpMe(SingletonMono<AnimationHelper>.instance, time / 3f, SingletonMono<AnimationHelper>.instance.easeInEaseOut, delegate(float lerpValue)
		{
			theItem.localScale = UnityEngine.Vector3.Lerp(startScale, midScale, lerpValue);
		}, delegate
		{
			AnimationHelper.lerpMe(SingletonMono<AnimationHelper>.instance, time / 3f * 2f, SingletonMono<AnimationHelper>.instance.easeInEaseOut, delegate(float lerpValue)
			{
				theItem.localScale = UnityEngine.Vector3.Lerp(midScale, endScale, lerpValue);
			}, delegate
			{
				theItem.localScale = endScale;
				BoingPopper.itemsPopping.Remove(theItem);
				if (complete != null)
				{
					complete();
				}
			});
		});
		return true;
	}

	public static bool boingGrow(UnityEngine.Transform theItem, float scale = 1.3f, float time = 0.25f, System.Action complete = null)
	{
		if (BoingPopper.itemsPopping.ContainsKey(theItem))
		{
			return false;
		}
		BoingPopper.itemsPopping[theItem] = true;
		// Grow always starts from 0.15 on every axis, whatever the item's current size.
		UnityEngine.Vector3 startScale = UnityEngine.Vector3.one * 0.15f;
		UnityEngine.Vector3 midScale = theItem.localScale * scale;
		// The current localScale is taken as the resting target, so grow should be called while
		// the item is at its normal size.
		UnityEngine.Vector3 endScale = theItem.localScale;
		AnimationHelper.lerpMe(SingletonMono<AnimationHelper>.instance, time / 3f, SingletonMono<AnimationHelper>.instance.easeInEaseOut, delegate(float lerpValue)
		{
			theItem.localScale = UnityEngine.Vector3.Lerp(startScale, midScale, lerpValue);
		}, delegate
		{
			AnimationHelper.lerpMe(SingletonMono<AnimationHelper>.instance, time / 3f * 2f, SingletonMono<AnimationHelper>.instance.easeInEaseOut, delegate(float lerpValue)
			{
				theItem.localScale = UnityEngine.Vector3.Lerp(midScale, endScale, lerpValue);
			}, delegate
			{
				theItem.localScale = endScale;
				BoingPopper.itemsPopping.Remove(theItem);
				if (complete != null)
				{
					complete();
				}
			});
		});
		return true;
	}

	/// <summary>
	/// Shared by all three methods, so a pop, shrink or grow on one transform excludes the others
	/// until it finishes; only key presence is checked, and the stored value is always true.
	/// </summary>
	public static System.Collections.Generic.Dictionary<UnityEngine.Transform, bool> itemsPopping = new System.Collections.Generic.Dictionary<UnityEngine.Transform, bool>();
}
