/*
 * Fades the alpha of every material on this object's Renderer toward a target. The target comes
 * from contact counts reported by the DetectContact base: minAlpha while anything on detectLayers
 * touches, maxAlpha otherwise. OnSecretReveal fires only when that touching state flips.
 */
using System;
using UnityEngine;

public class RevealSecret : DetectContact
{
    public LayerMask detectLayers;
    public event Action<bool> OnSecretReveal;
    public float maxAlpha = 1.0f;
    public float minAlpha;
    public float currentAlpha;
    public float changeSpeed = 1.0f;
    protected Renderer renderer;
    public float targetAlpha = 1.0f;
    private bool lastReveal;

    /// <summary>
    /// Applies targetAlpha at once, with no fade, so the object starts at its resting alpha.
    /// </summary>
    protected virtual void Start()
    {
        renderer = GetComponent<Renderer>();
        currentAlpha = targetAlpha;
        foreach (var material in renderer.materials)
        {
            var prevColour = material.color;
            material.color = new Color(prevColour.r, prevColour.g, prevColour.b, currentAlpha);
        }
    }

    private void Update()
    {
        var hasChanged = false;
        if (currentAlpha < targetAlpha)
        {
            // Steps by changeSpeed per second and clamps at the target so it never overshoots. For
            // example, a speed of 2 at 0.1 s per frame moves 0.2 per frame.
            currentAlpha = Mathf.Min(targetAlpha, currentAlpha + (changeSpeed * Time.deltaTime));
            hasChanged = true;
        }
        else if (currentAlpha > targetAlpha)
        {
            currentAlpha = Mathf.Max(targetAlpha, currentAlpha - (changeSpeed * Time.deltaTime));
            hasChanged = true;
        }
        if (hasChanged)
        {
            foreach (var material in renderer.materials)
            {
                var prevColour = material.color;
                material.color = new Color(prevColour.r, prevColour.g, prevColour.b, currentAlpha);
            }
        }
    }

    /// <summary>
    /// lastReveal starts false, so a first report with no contact raises no event.
    /// </summary>
    protected override void ContactCountChange(int layer, int newCount)
    {
        var reveal = Any(detectLayers);
        targetAlpha = reveal ? minAlpha : maxAlpha;
        if (OnSecretReveal != null && lastReveal != reveal)
        {
            OnSecretReveal(reveal);
        }
        lastReveal = reveal;
    }
}
