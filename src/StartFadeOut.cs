/*
 * FadeOut plays the state named animationName on the assigned Animator.
 */
using UnityEngine;

public class StartFadeOut : MonoBehaviour
{
    public Animator animator;
    public string animationName;

    public void FadeOut()
    {
        animator.Play(animationName);
    }
}
