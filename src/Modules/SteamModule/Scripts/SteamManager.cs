/*
 * An empty component that DisallowMultipleComponent limits to one per GameObject.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class SteamManager : MonoBehaviour
{
}
