/*
 * Eases this object toward a target in x and y and keeps its own starting z. With a Camera and
 * LimitsTag set, the eased point is clamped into tagged BoxCollider2D areas shrunk by the view,
 * taking the nearest result.
 */
using UnityEngine;

public class Follow2D : MonoBehaviour {

	public float Factor = 0.2f;
	
	public GameObject Target;
	public string LimitsTag;

	Camera camera;
	Vector3 expected;
	Vector3 camSize;
	GameObject[] limits;

	void Start() {
		camera = GetComponent<Camera> ();
		expected = transform.position;
		if (camera != null && !string.IsNullOrEmpty(LimitsTag)) {
			limits = GameObject.FindGameObjectsWithTag (LimitsTag);
		}
	}

	void Update () {
		var t = Target.transform.position;
		var prev = expected;
		var diff = t - prev;
		diff.z = 0.0f;
		// With Factor 0.2, a target 10 units away is approached by 2 units this frame; expected
		// stays unclamped, so easing continues from it.
		expected = prev + diff * Factor;

		var result = expected;
		var closestDist = float.MaxValue;

		if (camera != null && !string.IsNullOrEmpty(LimitsTag)) {
			Vector2 camHalfSize;
			if (camera.orthographic) {
				var halfSizeY = camera.orthographicSize;
				var halfSizeX = halfSizeY * camera.aspect;
				// Despite its name this is the full view size; Bounds.Expand changes each side by
				// half the amount, so the negative shrinks each side by a half-view.
				camHalfSize = new Vector2 (halfSizeX * 2.0f, halfSizeY * 2.0f);
			} else {
				var dist = Mathf.Abs (t.z - prev.z);
				var halfSizeY = Mathf.Tan (camera.fieldOfView * Mathf.Deg2Rad * 0.5f) * dist;
				camHalfSize = new Vector2 (halfSizeY * camera.aspect * 2.0f, halfSizeY * 2.0f);
			}
			camSize = camHalfSize;
			foreach (var limit in limits) {
				var collider = limit.GetComponent<BoxCollider2D> ();
				if (collider == null) continue;
				var size = collider.bounds;
				size.Expand (-camHalfSize);
				var x = Mathf.Clamp (expected.x, size.min.x, size.max.x);
				var y = Mathf.Clamp (expected.y, size.min.y, size.max.y);
				var closestLimitPos = new Vector3 (x, y, prev.z);
				var dist = Vector3.Distance (closestLimitPos, expected);
				// The limit with the closest clamped point wins, so a point already inside any
				// area stays where it is.
				if (dist < closestDist) {
					closestDist = dist;
					result = closestLimitPos;
				}
			}
		}

		transform.position = result;
	}

	void OnDrawGizmos() {
		if (camera != null && !string.IsNullOrEmpty(LimitsTag)) {
			Gizmos.DrawWireCube (transform.position, camSize);
		}
	}
}
