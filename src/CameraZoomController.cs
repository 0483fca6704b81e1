/*
 * Scales an orthographic camera's view relative to the size and height it has at Start, and lifts
 * the camera as the view widens so zooming out grows the view mostly upward.
 * SetZoomWithShapeLength picks the scale that fits a shape's top.
 */
using UnityEngine;

public class CameraZoomController : MonoBehaviour
{
    public static CameraZoomController SharedInstance;
    private float defaultCameraSize = 5;

    private float cameraSize = 5;

    private float defaultPosY;

    private float moveYFactor = 0.7f;

    private Camera camera;
    // Use this for initialization
    void Awake()
    {
        SharedInstance = this;
        camera = GetComponent<Camera>();
    }

    void Start()
    {
        defaultCameraSize = camera.orthographicSize;
        defaultPosY = transform.position.y;
    }

    public void SetZoom(float scale)
    {
        // Starting from the default on every call makes the result depend only on scale. With
        // default 5 and scale 2, the size becomes 10 and the camera rises 5 × 0.7 = 3.5.
        Reset();
        cameraSize = defaultCameraSize * scale;
        if(camera.orthographicSize != cameraSize)
        {
            camera.orthographicSize = cameraSize;
            transform.position = new Vector3(transform.position.x, defaultPosY + (cameraSize - defaultCameraSize) * moveYFactor, transform.position.z);
        }
    }

    public void SetZoomWithShapeLength(float shapeLength, float lineStartY = 0f)
    {
        // The line grows upward from lineStartY, so the top of the zoomed view,
        // defaultPosY + (size - default) * moveYFactor + size, must reach lineStartY + shapeLength.
        var scale = (lineStartY - defaultPosY + shapeLength + defaultCameraSize * moveYFactor) / (defaultCameraSize * (1 + moveYFactor));
        // Scales below 1 are raised to 1, so a short shape never zooms in past the default view.
        SetZoom(Mathf.Max(1f, scale));
    }

    private void Reset()
    {
        camera.orthographicSize = defaultCameraSize;
        transform.position = new Vector3(transform.position.x, defaultPosY, transform.position.z);
    }
}
