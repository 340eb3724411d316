/*
 * Hovers a wasp above terrain, turns it to face a target and drops it into ragdoll for a stun when
 * a weak point breaks. Update sizes a vertical force from a downward ray onto the Terrain layer.
 * After the stun the mob parts are sent back, and the Animator resumes only when all of them
 * report through OnMobPartReturned.
 */
using UnityEngine;

public class WaspController : EntityController {
    public float distanceFromGround = 1f;
    public Transform target;
    public Transform weapon;
    public ParticleSystem enemyDamageParticle;
    public AudioSource enemyDamageSound;
    public AudioSource audioHit;
    public float raiseForce;
    public float spinForce;
    public float approachForce;
    public float stunTime;
    public bool isRagdoll, flipped;

    public float dbg_yForce, dbg_spin;
    public Vector3 dbg_hitpos;

    void Start() {
        if ( enemyDamageParticle ) {
            Renderer r = enemyDamageParticle.GetComponent<Renderer>();
            // Order 1 draws the damage particles above renderers left at order 0 in the same
            // sorting layer.
            r.sortingOrder = 1;
        }
    }

    void Update() {
        if ( stunTime > 0 ) {
            stunTime -= Time.deltaTime;
            // Only the frame that crosses zero ends the stun, since later frames skip this block.
            if ( stunTime <= 0 ) {
                ExitRagdollMode();
            }
        }
        if ( !isRagdoll ) {
            RaycastHit2D hit = Physics2D.Linecast(
                transform.position,
                transform.position + new Vector3(0, -raiseForce, 0),
                (1 << LayerMask.NameToLayer("Terrain"))
                );
            float yForce;
            if ( hit.collider != null ) {
                dbg_hitpos = hit.point;
                // Example with distanceFromGround 1 and raiseForce 2: a hit at 0.5 gives min(1,
                // 0.5) * 2 = 1 upward, and a hit at 1.8 gives -0.8 * 2 = -1.6. With no ground in
                // range the force is -2 and spin drops to 0.
                yForce = Mathf.Min(1, distanceFromGround - hit.distance)*raiseForce;
            } else yForce = -raiseForce;
            dbg_yForce = yForce;
            float spin = raiseForce - Mathf.Abs(yForce);
            if ( target && spin > .1 ) {
                float xForce = Mathf.Min(1, target.position.x - weapon.position.x)*spin*approachForce;
                // localScale is mirrored only when the sign of xForce disagrees with flipped, so
                // the scale toggles once per change of side.
                if ( xForce > 0 && !flipped ) {
                    flipped = true;
                    transform.localScale = Vector3.Scale(transform.localScale, new Vector3(-1, 1, 1));
                } else if ( xForce < 0 && flipped ) {
                    flipped = false;
                    transform.localScale = Vector3.Scale(transform.localScale, new Vector3(-1, 1, 1));
                }
                if ( flipped ) xForce = -xForce;
            }
        }
    }

    private void OnDrawGizmos() {
        Gizmos.DrawLine(transform.position, dbg_hitpos);
    }

    private readonly System.Collections.Generic.List<MobPart> partsReturning = new System.Collections.Generic.List<MobPart>();

    public override void OnWeakPointBroken(WeakPoint weakPoint) {
        base.OnWeakPointBroken(weakPoint);
        stunTime = 3;
        EnterRagdollMode();
    }

    private void EnterRagdollMode() {
        Debug.Log("Enter Ragdoll");
        isRagdoll = true;
        foreach (MobPart part in GetComponentsInChildren<MobPart>()) {
            part.ChangeMode(false);
        }
        if (GetComponent<Animator>() != null)
            GetComponent<Animator>().enabled = false;
        else
            Debug.LogWarning("No Animator found");
    }

    private void ExitRagdollMode() {
        Debug.Log("Exit Ragdoll");
        isRagdoll = false;
        partsReturning.Clear();
        foreach (MobPart part in GetComponentsInChildren<MobPart>()) {
            part.ChangeMode(true);
            partsReturning.Add(part);
        }
        Debug.Log("Parts returning: " + partsReturning.Count);
    }

    /// <summary>
    /// The Animator is enabled only after the last part sent back by ExitRagdollMode has been
    /// removed from the list.
    /// </summary>
    public override void OnMobPartReturned(MobPart mobPart) {
        partsReturning.Remove(mobPart);
        Debug.Log("Parts still returning: " + partsReturning.Count);
        if (partsReturning.Count == 0) {
            GetComponent<Animator>().enabled = true;
        }
    }
}
