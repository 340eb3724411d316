using UnityEngine;

public class FakeParallax : MonoBehaviour 
{
	public Vector2 ParallaxScale;

	Vector2 startPosition;

	// Use this for initialization
	void Start () 
	{
		startPosition = transform.position;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (Camera.main != null) {
			var dist = (Vector2)Camera.main.transform.position - startPosition;
			dist.x *= ParallaxScale.x;
			dist.y *= ParallaxScale.y;
			transform.position = startPosition + dist;
		}
	}
}
