/*
 * Builds a Catmull-Rom curve through the world positions of this object's children, in child
 * order. It samples the curve into points with running distances, then answers length and
 * point-at-distance queries. Every query first calls rebuildIfNodesMoved, which compares the
 * children with the cached nodes. It resamples when the child count or any position changed. Point
 * lookups binary-search the running distances and blend the two samples on either side.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class SplinePath : MonoBehaviour {
	/// <summary>
	/// buildSamples treats values below 1 as 1.
	/// </summary>
	public int samplesPerSegment = 16;

	private readonly List<Vector3> nodes = new List<Vector3>();
	private readonly List<Vector3> samplePoints = new List<Vector3>();
	private readonly List<float> sampleDistances = new List<float>();

	public float curveLength {
		get {
			rebuildIfNodesMoved();
			// The length is the last running distance, or 0 when there are no children.
			return sampleDistances.Count > 0 ? sampleDistances[sampleDistances.Count - 1] : 0f;
		}
	}

	public Vector3 pointOnCurveAtDistance(float distance) {
		rebuildIfNodesMoved();

		// With no children there is no curve, so the object's own position stands in for every
		// distance.
		if (samplePoints.Count == 0) {
			return transform.position;
		}
		if (samplePoints.Count == 1 || distance <= 0f) {
			return samplePoints[0];
		}

		int last = samplePoints.Count - 1;
		if (distance >= sampleDistances[last]) {
			return samplePoints[last];
		}

		// The search keeps sampleDistances[low] <= distance < sampleDistances[high]. Example:
		// distances 0,1,3,6 and distance 2 end with low 1 and high 2, giving t = (2-1)/2 = 0.5.
		int low = 0;
		int high = last;
		while (high - low > 1) {
			int mid = (low + high) / 2;
			if (sampleDistances[mid] <= distance) {
				low = mid;
			} else {
				high = mid;
			}
		}

		float span = sampleDistances[high] - sampleDistances[low];
		// A zero span comes from two samples at the same spot, such as coincident nodes. It yields
		// the lower sample instead of dividing by zero.
		float t = span > 0f ? (distance - sampleDistances[low]) / span : 0f;
		return Vector3.Lerp(samplePoints[low], samplePoints[high], t);
	}

	void rebuildIfNodesMoved() {
		int count = transform.childCount;
		bool changed = count != nodes.Count;
		for (int i = 0; i < count && !changed; i++) {
			if (transform.GetChild(i).position != nodes[i]) {
				changed = true;
			}
		}
		if (!changed && (count == 0 || samplePoints.Count > 0)) {
			return;
		}

		nodes.Clear();
		for (int i = 0; i < count; i++) {
			nodes.Add(transform.GetChild(i).position);
		}
		buildSamples();
	}

	void buildSamples() {
		samplePoints.Clear();
		sampleDistances.Clear();
		if (nodes.Count == 0) {
			return;
		}

		samplePoints.Add(nodes[0]);
		sampleDistances.Add(0f);

		int steps = Mathf.Max(1, samplesPerSegment);
		for (int segment = 0; segment < nodes.Count - 1; segment++) {
			// At either end the missing neighbour is clamped to the end node itself. With a single
			// node the loop does not run and only one sample exists.
			Vector3 p0 = nodes[Mathf.Max(segment - 1, 0)];
			Vector3 p1 = nodes[segment];
			Vector3 p2 = nodes[segment + 1];
			Vector3 p3 = nodes[Mathf.Min(segment + 2, nodes.Count - 1)];

			for (int step = 1; step <= steps; step++) {
				Vector3 point = catmullRom(p0, p1, p2, p3, (float)step / steps);
				// Distance is the sum of straight chords between samples. It only approximates arc
				// length, and gets closer with more samples per segment.
				float distance = sampleDistances[sampleDistances.Count - 1] + Vector3.Distance(samplePoints[samplePoints.Count - 1], point);
				samplePoints.Add(point);
				sampleDistances.Add(distance);
			}
		}
	}

	static Vector3 catmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
		float t2 = t * t;
		float t3 = t2 * t;
		// At t = 0 this gives p1 and at t = 1 it gives p2, so the curve passes through every node.
		return 0.5f * ((2f * p1) + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
	}
}
