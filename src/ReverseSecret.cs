/*
 * Inverts RevealSecret: the renderer in targetMaterials starts opaque and fades out. The first
 * contact from detectLayers locks it opaque, makes its collider solid and calls FinishLevel on the
 * GameController, and later contacts are ignored.
 */
using UnityEngine;

public class ReverseSecret : RevealSecret
{
    public Renderer targetMaterials;
    private bool closed;
    private GameController controller;

    /// <summary>
    /// Replaces the base Start, so material alphas aren't set up front.
    /// </summary>
    protected override void Start()
    {
        renderer = targetMaterials;
        currentAlpha = 1.0f;
        targetAlpha = 0.0f;
        controller = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();
    }

    protected override void ContactCountChange(int layer, int newCount)
    {
        if (closed)
        {
            return;
        }
        var any = Any(detectLayers);
        if (any)
        {
            closed = true;
            targetAlpha = 1;
            var co = targetMaterials.GetComponent<Collider2D>();
            if (co)
            {
                co.isTrigger = false;
            }
            controller.FinishLevel();
        }
        else if(!closed)
        {
            targetAlpha = 0;
        }
    }
}
