using RenderHeads.Media.AVProVideo;
using UnityEngine;

/// <summary>
/// The camera inside the sphere that a 360 video is applied to. Each 360 view gets its own layer, so
/// its camera renders only its own sphere.
/// </summary>
public class Video360Setup : MonoBehaviour
{
    const int FirstVideoLayer = 8;
    const float DragDegreesPerPixel = 0.1f;

    public Camera camera;
    public ApplyToMesh applyToMesh;

    public void InitializeVideo360Camera(float width, float height)
    {
        if (height > 0)
            camera.aspect = width / height;
    }

    public void SetLayers(int index)
    {
        int layer = FirstVideoLayer + index;
        applyToMesh.gameObject.layer = layer;
        camera.cullingMask = 1 << layer;
    }

    /// <summary>
    /// Looks at latitude lat (up is positive) and longitude lon, in degrees.
    /// </summary>
    public void SetInitialRotation(float lat, float lon)
    {
        camera.transform.eulerAngles = new Vector3(-lat, lon, 0);
    }

    /// <summary>
    /// Turns the camera the way the sphere is dragged.
    /// </summary>
    public void DragCamera(float moveX, float moveY)
    {
        Vector3 euler = camera.transform.eulerAngles;
        float pitch = Mathf.Clamp(euler.x + moveY * DragDegreesPerPixel, -89f, 89f);
        float yaw = (euler.y - moveX * DragDegreesPerPixel) % 360f;
        camera.transform.eulerAngles = new Vector3(pitch, yaw, 0);
    }
}
