/*
 * Declares a component type with no fields or methods.
 */
using UnityEngine;

public sealed class BackButton : MonoBehaviour
{
}
