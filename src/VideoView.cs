/*
 * Shows a MediaPlayer's video through a uGUI display and zooms on its centre by narrowing the
 * display's UV rectangle. Initialize and Release attach and detach the player, and ResetZoom shows
 * the full frame. Both zoom entry points stop early when zoomEnabled is off, let the base class
 * run, then turn the input into a new rectangle width.
 */
using RenderHeads.Media.AVProVideo;
using UnityEngine;

/// <summary>
/// The 2D video view: it shows its MediaPlayer and zooms on the centre like Video360View.
/// </summary>
public class VideoView : VideoViewBase
{
    public DisplayUGUI displayUGUI;

    public override void Initialize(MediaPlayer mediaPlayer, int index, int viewpointId, string viewpointName)
    {
        base.Initialize(mediaPlayer, index, viewpointId, viewpointName);
        displayUGUI.CurrentMediaPlayer = mediaPlayer;
    }

    public override void Release()
    {
        base.Release();
        displayUGUI.CurrentMediaPlayer = null;
    }

    public override void ResetZoom()
    {
        base.ResetZoom();
        displayUGUI.uvRect = GetUVRect(0, 0, 1);
    }

    public override void ZoomCenter(float zoomVal)
    {
        if (!zoomEnabled)
            return;

        base.ZoomCenter(zoomVal);
        Zoom(displayUGUI.uvRect.width - zoomVal * zoomSpeed * 0.001f);
    }

    protected override void Zoom(Vector2 scrollDelta, Vector2 pointerPosition)
    {
        if (!zoomEnabled)
            return;

        base.Zoom(scrollDelta, pointerPosition);
        Zoom(displayUGUI.uvRect.width - scrollDelta.y * zoomSpeed * 0.001f);
    }

    private void Zoom(float newWidthVal)
    {
        // clamp to 1/3 zoom
        newWidthVal = Mathf.Clamp(newWidthVal, 0.3f, 1);
        // Equal offsets on both axes keep the view centred: a width of 0.5 gives offset 0.25,
        // which shows the middle half of the frame.
        float offset = (1 - newWidthVal) / 2;
        displayUGUI.uvRect = GetUVRect(offset, offset, newWidthVal);
    }
}
