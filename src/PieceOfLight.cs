using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Logic for light pieces
/// </summary>
public class PieceOfLight : MonoBehaviour
{
    #region Members
    /// <summary>
    /// If this piece is hidden, use this value to determine what we should be seeing
    /// </summary>
    public RevealSecret SecretCover;
    /// <summary>
    /// What the piece should look like.
    /// </summary>
    protected float targetAlpha;
    /// <summary>
    /// What the piece currently looks like.
    /// </summary>
    protected float currentAlpha;
    /// <summary>
    /// The renderers to manipulate if we're a secret piece
    /// </summary>
    private SpriteRenderer[] renderers;
    /// <summary>
    /// How fast to speed up when the player gets close
    /// </summary>
    public float acceleration;
    /// <summary>
    /// How fast to undo the appearance of the secret when it gets revealed or hidden
    /// </summary>
    public float changeSpeed = 1;
    /// <summary>
    /// If the player is close
    /// </summary>
    private bool approaching;
    /// <summary>
    /// Speed to travel towards the player at
    /// </summary>
    private float speed;
    /// <summary>
    /// The player's collider that the piece travels towards.
    /// </summary>
    private CircleCollider2D player;
    #endregion

    #region MonoBehaviour
    /// <summary>
    /// Register with the game controller and handle if this piece has a secret cover
    /// </summary>
    void Start()
    {
        GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>().AddPiece(this);

        if(SecretCover != null)
        {
            SecretCover.OnSecretReveal += OnSecretReveal;
            renderers = GetComponentsInChildren<SpriteRenderer>().Except(GetComponents<SpriteRenderer>()).ToArray();

            currentAlpha = targetAlpha;
            foreach(SpriteRenderer r in renderers)
            {
                Color c = r.color;
                r.color = new Color(c.r, c.g, c.b, currentAlpha);
            }
        }
    }

    /// <summary>
    /// Stop listening for the secret being revealed
    /// </summary>
    void OnDestroy()
    {
        if(SecretCover != null)
        {
            SecretCover.OnSecretReveal -= OnSecretReveal;
        }
    }

    /// <summary>
    /// Move close to the user if we're flagged and lower alpha over time if the secret is being revealed
    /// </summary>
    void Update()
    {
        if(approaching)
        {
            speed += acceleration * Time.deltaTime;
            float ds = speed * Time.deltaTime;
            Vector3 diff = player.transform.position - transform.position;

            if(diff.magnitude <= player.radius + ds)
            {
                GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>().GotPiece(this);
                Destroy(gameObject);
                approaching = false;
            }
            else
            {
                diff.Normalize();
                transform.position += ds * diff;
            }
        }

        //Check if this piece is a secret
        if(SecretCover != null)
        {
            bool shouldUpdate = false;
            if(currentAlpha < targetAlpha)
            {
                currentAlpha = Mathf.Min(targetAlpha, currentAlpha + changeSpeed * Time.deltaTime);
                shouldUpdate = true;
            }
            else if(currentAlpha > targetAlpha)
            {
                currentAlpha = Mathf.Max(targetAlpha, currentAlpha - changeSpeed * Time.deltaTime);
                shouldUpdate = true;
            }

            if(shouldUpdate == true)
            {
                foreach(SpriteRenderer renderer in renderers)
                {
                    Color c = renderer.color;
                    renderer.color = new Color(c.r, c.g, c.b, currentAlpha);
                }
            }
        }
    }
    #endregion

    #region Callbacks
    /// <summary>
    /// Handle the logic to reveal the secret
    /// </summary>
    private void OnSecretReveal(bool reveal)
    {
        targetAlpha = (reveal) ? 1.0f : 0.0f;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if(!(other is CircleCollider2D))
            return;

        if(!approaching)
        {
            player = (CircleCollider2D)other;
            approaching = true;
            speed = 0;
        }
    }
    #endregion
}
