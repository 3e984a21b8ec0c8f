/*
 * Shows a 360-degree video inside a UI RawImage. A separately instantiated Video360Setup, with its
 * own camera and video mesh, renders into a RenderTexture that the RawImage displays. Initialize
 * creates the setup if needed, activates it, sets its layers from Index and hands the MediaPlayer
 * to the mesh. InitializeRenderTexture reads setup.camera, so it needs a setup first. Drag input
 * rotates the setup's camera, and zoom crops the RawImage's uvRect around its center. Release
 * destroys the texture and setup, while Hide only deactivates them.
 */
using System;
using System.Collections;
using TeldeVik.MvcGui;
using RenderHeads.Media.AVProVideo;

using UnityEngine;
using UnityEngine.UI;

public class Video360View : VideoViewBase
{
    /// <summary>
    /// Instantiated by Create360Setup, so its root must carry a Video360Setup component.
    /// </summary>
    public Transform videoView360SetupPrefab;
    public RenderTexture renderTexture;
    public RawImage rawImageTarget;

    public Video360Setup setup;

    /// <summary>
    /// uvRect width captured when a pinch starts, so each pinch scales from that starting width
    /// rather than compounding frame by frame.
    /// </summary>
    private float currentWidth;

    private void OnEnable()
    {
        // Chooses the input handler once per enable: either multi-touch pinch and drag, or plain
        // drag only. OnDisable unsubscribes whichever handlers are present, keeping the
        // subscriptions balanced across enable cycles.
        if (zoomEnabled)
        {
            FsUIMultiTouchHandler handler = rawImageTarget.gameObject.AddComponentIfMissing<FsUIMultiTouchHandler>();
            handler.OnPinchStart += MultiTouchHandler_OnPinchStart;
            handler.OnPinch += MultiTouchHandler_OnPinch;
            handler.OnDragged += MultiTouchHandler_OnDragged;
        }
        else
        {
            rawImageTarget.gameObject.RemoveComponent<FsUIMultiTouchHandler>();
            rawImageTarget.gameObject.AddComponentIfMissing<FsUIDragHandler>().OnDragged += HandleOnDragged;
        }
    }

    private void OnDisable()
    {
        FsUIMultiTouchHandler multiTouchHandler = rawImageTarget.GetComponent<FsUIMultiTouchHandler>();
        if (multiTouchHandler != null)
        {
            multiTouchHandler.OnPinchStart -= MultiTouchHandler_OnPinchStart;
            multiTouchHandler.OnPinch -= MultiTouchHandler_OnPinch;
            multiTouchHandler.OnDragged -= MultiTouchHandler_OnDragged;
        }

        FsUIDragHandler dragHandler = rawImageTarget.GetComponent<FsUIDragHandler>();
        if (dragHandler != null)
        {
            dragHandler.OnDragged -= HandleOnDragged;
        }
    }

    public override void Initialize(MediaPlayer mediaPlayer, int index, int viewpointId, string viewpointName)
    {
        base.Initialize(mediaPlayer, index, viewpointId, viewpointName);

        // create 360 setup
        if (!Has360Setup())
        {
            // Create360Setup assigns the setup field synchronously; only the camera sizing is
            // deferred. SetLayers and the Player assignment below can therefore use setup right
            // away.
            Create360Setup();
        }

        // enable 360 setup
        if (Has360Setup())
        {
            setup.camera.gameObject.SetActive(true);
            rawImageTarget.gameObject.SetActive(true);
            setup.applyToMesh.gameObject.SetActive(true);
        }

        SetLayers();
        setup.applyToMesh.Player = mediaPlayer;
    }

    public void InitializeRenderTexture(int width, int height)
    {
        // The texture is created only once, so on later calls width and height are ignored and the
        // existing texture is reused.
        if (renderTexture == null)
        {
            renderTexture = new RenderTexture(width, height, 16, RenderTextureFormat.ARGB32)
            {
                name = "Video360ViewRenderTexture"
            };
            renderTexture.Create();
        }

        setup.camera.targetTexture = renderTexture;
        rawImageTarget.texture = renderTexture;
    }

    public void Create360Setup()
    {
        Video360Setup setup = Instantiate(videoView360SetupPrefab).GetComponent<Video360Setup>();
        Setup360Camera(setup);
    }

    public override void Release()
    {
        base.Release();

        // The RawImage is cleared before the texture is destroyed so it no longer points at it.
        rawImageTarget.texture = null;

        if (renderTexture != null)
        {
            renderTexture.Release();
            Destroy(renderTexture);
        }

        if (Has360Setup())
        {
            setup.camera.targetTexture = null;
            setup.applyToMesh.Player = null;
            setup.applyToMesh.gameObject.SetActive(false);

            // Reading Renderer.material gives the renderer its own material instance, which is
            // destroyed here together with the setup object.
            Destroy(setup.applyToMesh.GetComponent<Renderer>().material);
            Destroy(setup.gameObject);
        }
    }

    public override void Hide()
    {
        base.Hide();

        if (Has360Setup())
        {
            setup.camera.gameObject.SetActive(false);
            setup.applyToMesh.gameObject.SetActive(false);
        }

        if (rawImageTarget != null)
        {
            rawImageTarget.gameObject.SetActive(false);
        }
    }

    public Vector2 GetViewSize()
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        return new Vector2(rectTransform.rect.width, rectTransform.rect.height);
    }

    public bool Has360Setup()
    {
        return setup != null;
    }

    public void Setup360Camera(Video360Setup setup)
    {
        this.setup = setup;
        StartCoroutine(SetVideo360CameraSize());
    }

    /// <summary>
    /// Wait 1 frame before setting camera view
    /// </summary>
    private IEnumerator SetVideo360CameraSize()
    {
        yield return null;
        Vector2 viewSize = GetViewSize();
        // Passes the view's RectTransform width and height, read after the one-frame wait.
        setup.InitializeVideo360Camera(viewSize.x, viewSize.y);
    }

    public void SetLayers()
    {
        setup.SetLayers(Index);
    }

    public void SetInitialRotation(float lat, float lon)
    {
        setup.SetInitialRotation(lat, lon);
    }

    public override void ResetZoom()
    {
        base.ResetZoom();
        // zoom out
        SetRawImageUVRect(0, 0, 1);
    }

    public override void ZoomCenter(float zoomVal)
    {
        if (!zoomEnabled)
            return;

        base.ZoomCenter(zoomVal);

        // change uvRect based on mousewheel
        float newWidthVal = rawImageTarget.uvRect.width - zoomVal * zoomSpeed * 0.001f;

        Zoom(newWidthVal);
    }

    /// <summary>
    /// Zoom in at point
    /// </summary>
    /// <param name="scrollDelta">Mouse scroll val</param>
    /// <param name="pointerPosition">Mouse position</param>
    protected override void Zoom(Vector2 scrollDelta, Vector2 pointerPosition)
    {
        if (!zoomEnabled)
            return;

        base.Zoom(scrollDelta, pointerPosition);

        // change uvRect based on mousewheel
        float newWidthVal = rawImageTarget.uvRect.width - scrollDelta.y * zoomSpeed * 0.001f;

        Zoom(newWidthVal);
    }

    private void Zoom(float newWidthVal)
    {
        // clamp to 1/3 zoom
        newWidthVal = Mathf.Clamp(newWidthVal, 0.3f, 1);

        // Centers the crop. For a width of 0.5, x and y are 0.25, so the middle half of the
        // texture is shown. The clamp above keeps the width between 0.3 and 1.
        float x = (1 - newWidthVal) / 2;
        float y = (1 - newWidthVal) / 2;

        SetRawImageUVRect(x, y, newWidthVal);
    }

    protected void SetRawImageUVRect(float x, float y, float w)
    {
        rawImageTarget.uvRect = GetUVRect(x, y, w);
    }

    #region EVENT HANDLING

    private void MultiTouchHandler_OnPinchStart(object sender, FsUIPinchEventArgs e)
    {
        if (!zoomEnabled)
            return;

        currentWidth = rawImageTarget.uvRect.width;
    }

    private void MultiTouchHandler_OnDragged(object sender, GenericEventArgs<MultiTouchPointerEventData> e)
    {
        // Only single-finger drags rotate the camera. When two pointers are active, the movement
        // goes through OnPinch instead.
        if (e.EventData.IsFirstPointer && e.EventData.AmountActivePointers == 1)
        {
            // Scaling by the uvRect width makes the same finger movement rotate the camera less
            // when zoomed in. At width 0.5, a 10-pixel delta becomes 5.
            float moveX = e.EventData.PointerEventData.delta.x * rawImageTarget.uvRect.width;
            float moveY = e.EventData.PointerEventData.delta.y * rawImageTarget.uvRect.width;

            setup.DragCamera(moveX, moveY);
        }
    }

    private void MultiTouchHandler_OnPinch(object sender, FsUIPinchEventArgs e)
    {
        if (!zoomEnabled)
            return;

        // touch on mobile - zoom in
        float newWidthVal = currentWidth / e.Delta;
        Zoom(newWidthVal);

        // drag
        float moveX = e.DeltaPosition.x * rawImageTarget.uvRect.width;
        float moveY = e.DeltaPosition.y * rawImageTarget.uvRect.width;
        setup.DragCamera(moveX, moveY);
    }

    private void HandleOnDragged(object sender, GenericEventArgs<UnityEngine.EventSystems.PointerEventData> e)
    {
        float moveX = e.EventData.delta.x * rawImageTarget.uvRect.width;
        float moveY = e.EventData.delta.y * rawImageTarget.uvRect.width;

        setup.DragCamera(moveX, moveY);
    }

    #endregion
}
