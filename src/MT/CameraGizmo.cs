/*
 * Draws a blue wire rectangle in the scene view, centred on this object and sized to the main
 * orthographic camera's view: height is twice orthographicSize, and width is that height times
 * aspect.
 */
using UnityEngine;

namespace MT
{
    public class CameraGizmo : MonoBehaviour
    {
        private readonly Color cubeColor = Color.blue;
    
        private void OnDrawGizmos()
        {
            DrawCameraBox();
        }

        private void DrawCameraBox()
        {
            Gizmos.color = cubeColor;

            float height = Camera.main.orthographicSize * 2;

            Vector3 center = transform.position;
            Vector3 size = new Vector3(height * Camera.main.aspect, height, 0);

            Gizmos.DrawWireCube(center, size);
        }
    }   
}
