/*
 * Resizes a rect by dragging a handle. InitializeResizeHandle stores the size limits, instantiates
 * the handle as a child and subscribes to its drag events; each drag changes the size within those
 * limits.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeldeVik.MvcGui
{
	/// <summary>
	/// Adds a resize handle in the bottom right corner; dragging it resizes the rect within its
	/// minimum and maximum size.
	/// </summary>
	public class FsUIResizable : MonoBehaviour
	{
		private RectTransform resizeHandle;
		private Vector2 minSize;
		private Vector2 maxSize;

		private RectTransform RectTransform => (RectTransform)transform;

		public void InitializeResizeHandle(RectTransform resizeHandlePrefab, Vector2 minSize, Vector2 maxSize)
		{
			this.minSize = minSize;
			this.maxSize = maxSize;

			resizeHandle = Instantiate(resizeHandlePrefab, transform);
			resizeHandle.name = "ResizeHandle";
			// Anchors (1, 0) pin the handle to the bottom right corner.
			resizeHandle.anchorMin = new Vector2(1, 0);
			resizeHandle.anchorMax = new Vector2(1, 0);
			resizeHandle.gameObject.AddComponentIfMissing<FsUIDragHandler>().OnDragged += HandleOnDragged;
		}

		private void HandleOnDragged(object sender, GenericEventArgs<PointerEventData> e)
		{
			Rect rect = RectTransform.rect;
			// Example: 300 by 200 with limits 150 by 100 to 600 by 400, dragged by (10, -5): width
			// 310, height 205; screen y points up, so dragging down grows the height.
			float width = Mathf.Clamp(rect.width + e.EventData.delta.x, minSize.x, maxSize.x);
			float height = Mathf.Clamp(rect.height - e.EventData.delta.y, minSize.y, maxSize.y);
			// Sizes each axis relative to the current anchors.
			RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
			RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
		}
	}
}
