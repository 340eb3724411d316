using UnityEngine;

[ExecuteInEditMode]

public class LookAt : MonoBehaviour
{
	public Transform Target;
	public Vector3 UpVector;
	
	// Update is called once per frame
	void Update ()
	{
		transform.LookAt(Target, UpVector);
	
	}
}
