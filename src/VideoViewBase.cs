/*
 * Base for views that each show one media player feed with a viewpoint caption. Initialize
 * activates the view and records its player index and viewpoint id. Clicks raise
 * OnVideoViewBaseClicked carrying the viewpoint id, and scroll input is forwarded to Zoom, which
 * subclasses override along with ZoomCenter, ResetZoom and Release. GetUVRect gives subclasses a
 * clamped square region for cropping.
 */
using TeldeVik.MvcGui;
using RenderHeads.Media.AVProVideo;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Base class for VideoView and Video360View.
/// </summary>
public class VideoViewBase : FsUIView, IPointerClickHandler, IScrollHandler
{
    public int Index { get; private set; }
    public int ViewpointId { get; private set; }
    public TextMeshProUGUI lblViewpoint;
    public float zoomSpeed = 1f;
    public bool zoomEnabled;

    public event EventHandler<GenericEventArgs<int>> OnVideoViewBaseClicked;

    public virtual void Initialize(MediaPlayer mediaPlayer, int index, int viewpointId, string viewpointName)
    {
        gameObject.SetActive(true);
        Index = index;
        ViewpointId = viewpointId;
        lblViewpoint.text = viewpointName;
    }

    public virtual void Release()
    {
    }

    //Do this when the mouse is clicked over the selectable object this script is attached to.
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        // Sends the viewpoint id, not the player index.
        OnVideoViewBaseClicked?.Invoke(this, new GenericEventArgs<int>(ViewpointId)); 
    }

    void IScrollHandler.OnScroll(PointerEventData data)
    {
        Zoom(data.scrollDelta, data.position);
    }

    public virtual void ZoomCenter(float zoomVal)
    {
    }

    protected virtual void Zoom(Vector2 scrollDelta, Vector2 pointerPosition)
    {
    }

    public virtual void ResetZoom()
    {
    }

    // X,Y = Left, Top = 0,0 | X,Y = right,buttom = 1,1 | W = 0(max)/1(min)
    protected Rect GetUVRect(float x, float y, float w)
    {
        // Width is clamped to 0.3–1 first, so x and y can then keep the square inside the unit
        // area. For example, w 0.5 and x 0.8 give x 0.5, and w 0.1 becomes 0.3.
        w = Mathf.Clamp(w, 0.3f, 1f);
        x = Mathf.Clamp(x, 0, 1 - w);
        y = Mathf.Clamp(y, 0, 1 - w);
        return new Rect(x, y, w, w);
    }
}
