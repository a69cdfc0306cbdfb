/*
 * Holds the serialized ParticleEvent list that ParticleController loads and indexes.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class ParticleLibrary : MonoBehaviour
{
	public List<ParticleEvent> events = new List<ParticleEvent>();
}
