/*
 * Tracks the trigger colliders overlapping this object, grouped by their layer, and raises OnEnter
 * and OnExit. Queries take either a layer name or, for Any, a LayerMask. Subclasses see each count
 * change through ContactCountChange before the events fire.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class DetectContact : MonoBehaviour {

	/// <summary>
	/// Keyed by layer index; a set is created on the first enter and kept afterwards, even when
	/// empty.
	/// </summary>
	private readonly Dictionary<int, HashSet<Collider2D>> contactByType =
		new Dictionary<int, HashSet<Collider2D>> ();

	/// <summary>
	/// Returned for layers with no set yet, so GetCollidersByType never returns null.
	/// </summary>
	private readonly HashSet<Collider2D> emptySet =
		new HashSet<Collider2D>();

	public event Action<Collider2D> OnEnter;

	public event Action<Collider2D> OnExit;

	public bool this[string contactType] {
		get { 
			return GetCountByType (contactType) > 0;
		}
	}

	public int GetCountByType(string contactType) {
		var count = 0;
		// An unknown layer name gives -1, which is never a key, so the count stays 0.
		var typeId = LayerMask.NameToLayer(contactType);
		HashSet<Collider2D> colliders;
		if (contactByType.TryGetValue (typeId, out colliders)) {
			count = colliders.Count;
		}
		return count;
	}

	public ICollection<Collider2D> GetCollidersByType(string contactType) {
		var typeId = LayerMask.NameToLayer(contactType);
		HashSet<Collider2D> colliders;
		if (contactByType.TryGetValue (typeId, out colliders)) {
			// This is the live set, so later enters and exits change what the caller holds.
			return colliders;
		}
		return emptySet;
	}


	void OnTriggerEnter2D(Collider2D other) {
		var layerId = other.gameObject.layer;
		HashSet<Collider2D> colliders;
		if (!contactByType.TryGetValue (layerId, out colliders)) {
			colliders = new HashSet<Collider2D>();
			contactByType [layerId] = colliders;
		}
		// A duplicate enter leaves the set unchanged but still reports the count and raises
		// OnEnter.
		colliders.Add (other);
		ContactCountChange (layerId, colliders.Count);
		if (OnEnter != null) {
			OnEnter (other);
		}
	}

	void OnTriggerExit2D(Collider2D other) {
		var layerId = other.gameObject.layer;
		HashSet<Collider2D> colliders;
		if (!contactByType.TryGetValue (layerId, out colliders) ||
		    (colliders.Count == 0)) {
			Debug.LogError(string.Format ("Layer {0} unexpected exit.", layerId));
		} else {
			colliders.Remove (other);
			ContactCountChange (layerId, colliders.Count);
		}
		if (OnExit != null) {
			OnExit (other);
		}
	}

	public bool Any(LayerMask jumpLayers) {
		// Layer 9 matches when bit 9 (value 512) of the mask is set and that layer's set is not
		// empty.
		return contactByType.Any (ct => (ct.Value.Count > 0) && ((jumpLayers.value & (1 << ct.Key)) != 0));
	}

	protected virtual void ContactCountChange(int layer, int newCount) {}
}
