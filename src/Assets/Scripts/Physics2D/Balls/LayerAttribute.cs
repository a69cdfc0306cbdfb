/*
 * A PropertyAttribute with no members of its own, usable as a marker on serialized fields.
 */
using UnityEngine;

public sealed class LayerAttribute : PropertyAttribute
{
}
