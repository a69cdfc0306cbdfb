/*
 * Component with no members, so it adds no behaviour of its own.
 */
using UnityEngine;

public sealed class WallCollider : MonoBehaviour
{
}
