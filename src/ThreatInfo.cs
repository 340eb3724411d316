/*
 * Gates attacks behind a cooldown: the timer grows each frame until it reaches recoveryTime, and
 * AttackSuccess sets it back to zero.
 */
using UnityEngine;

public class ThreatInfo : MonoBehaviour
{
	public float attackForce;
	public float recoveryTime;
	public float timeSinceAttack;

    public bool CanAttack { get { return timeSinceAttack >= recoveryTime && attackForce > 0.0f; } }

    // Use this for initialization
    void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (timeSinceAttack < recoveryTime)
		{
			timeSinceAttack += Time.deltaTime;
		}
	}

	public void AttackSuccess()
	{
		timeSinceAttack = 0.0f;
	}
}
