/*
 * Each frame closes Factor of the gap to the target, in all three axes.
 */
using UnityEngine;

public class Follow3D : MonoBehaviour {

	public float Factor = 0.2f;
	
	public GameObject Target;

	void Update () {
		var t = Target.transform.position;
		var prev = transform.position;
		var diff = t - prev;

		transform.position = prev + diff * Factor;
	}
}
