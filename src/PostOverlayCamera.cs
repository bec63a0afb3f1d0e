/*
 * Before each render, copies OriginalCamera's settings onto this camera, then applies its own
 * settings after the copy so they survive it: no clearing, and only CullingMask layers. This draws
 * those layers over the image already rendered.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.Camera))]
public class PostOverlayCamera : MonoBehaviour
{
    public Camera OriginalCamera;
    public LayerMask CullingMask;

    private Camera postCamera;

    void Start()
    {
        postCamera = GetComponent<UnityEngine.Camera>();
    }

    void OnPreRender()
    {
        if (postCamera == null)
            return;
        postCamera.CopyFrom(OriginalCamera);
        postCamera.clearFlags = CameraClearFlags.Nothing;
        postCamera.cullingMask = CullingMask;
    }
}
