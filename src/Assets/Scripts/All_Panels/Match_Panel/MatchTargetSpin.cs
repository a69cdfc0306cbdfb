/*
 * Copies the target's local z rotation onto this object every frame, keeping this object's own x
 * and y angles.
 */
using UnityEngine;

public class MatchTargetSpin : MonoBehaviour
{
  public Transform targetTransform;

  void Update()
  {
    if (this.targetTransform != null)
    {
      float targetSpin = this.targetTransform.localEulerAngles.z;
      Vector3 newSpin = transform.localEulerAngles;
      newSpin.z = targetSpin;
      transform.localEulerAngles = newSpin;
    }
  }
}
