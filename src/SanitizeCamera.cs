/*
 * Every frame, copies the chosen settings (field of view, orthographic size and aspect) from
 * saneCamera onto this object's Camera. With no saneCamera set, it does nothing.
 */
using UnityEngine;

public class SanitizeCamera : MonoBehaviour
{
    public Camera saneCamera;
    public bool SanitizeFov = true;
    public bool SanitizeOrthographicSize = true;
    public bool SanitizeAspectRatio = true;

    private void Update()
    {
        if (saneCamera != null)
        {
            // Looked up every frame, so this object must have a Camera.
            var c = GetComponent<Camera>();
            if (SanitizeFov)
            {
                c.fieldOfView = saneCamera.fieldOfView;
            }
            if (SanitizeOrthographicSize)
            {
                c.orthographicSize = saneCamera.orthographicSize;
            }
            if (SanitizeAspectRatio)
            {
                c.aspect = saneCamera.aspect;
            }
        }
    }
}
