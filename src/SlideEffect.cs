/*
 * Holds a single Acceleration value and has no behaviour of its own.
 */
using UnityEngine;

public class SlideEffect : MonoBehaviour
{
    public float Acceleration;
}
