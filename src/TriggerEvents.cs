/*
 * Forwards 2D trigger enter and exit callbacks to UnityEvents, so other objects can react through
 * the inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class TriggerEvents : MonoBehaviour 
{
	[System.Serializable]
	public class ColliderEvent2D : UnityEvent<Collider2D> {}

	/// <summary>
	/// Keeps inspector data that was saved under the older public names when it loads into these
	/// private fields.
	/// </summary>
	[FormerlySerializedAs("onTriggerEnter2D")]
	[SerializeField]
	ColliderEvent2D _triggerEnter2D = new ColliderEvent2D();

	public ColliderEvent2D onTriggerEnter2D { get { return _triggerEnter2D; } set { _triggerEnter2D = value; } }

	[FormerlySerializedAs("onTriggerExit2D")]
	[SerializeField]
	ColliderEvent2D _triggerExit2D = new ColliderEvent2D();

	public ColliderEvent2D onTriggerExit2D { get { return _triggerExit2D; } set { _triggerExit2D = value; } }

	void OnTriggerEnter2D(Collider2D other)
	{
		// The setter accepts null, hence the check.
		if (onTriggerEnter2D != null)
			onTriggerEnter2D.Invoke(other);
	}

	void OnTriggerExit2D(Collider2D other)
	{
		if (onTriggerExit2D != null)
			onTriggerExit2D.Invoke(other);
	}
}
