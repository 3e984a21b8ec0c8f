/*
 * Moves a rect by the pointer's drag delta. InitializeDraggable must run first: it puts a drag
 * handler on the handle, or on this object, and subscribes to its drag event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeldeVik.MvcGui
{
	/// <summary>
	/// Moves its rect by dragging the drag handle (or the rect itself when there is none).
	/// </summary>
	public class FsUIDraggable : MonoBehaviour
	{
		public RectTransform dragHandleRectTransform;
		private bool containToParentBounds;
		private FsUIDragHandler dragHandler;

		private RectTransform RectTransform => (RectTransform)transform;

		public void InitializeDraggable(bool containToParentBounds)
		{
			this.containToParentBounds = containToParentBounds;
			GameObject handle = dragHandleRectTransform != null ? dragHandleRectTransform.gameObject : gameObject;
			// The handle may be another object, hence the unsubscribe in OnDestroy.
			dragHandler = handle.AddComponentIfMissing<FsUIDragHandler>();
			dragHandler.OnDragged += HandleOnDragged;
		}

		private void OnDestroy()
		{
			if (dragHandler != null)
			{
				dragHandler.OnDragged -= HandleOnDragged;
			}
		}

		private void HandleOnDragged(object sender, GenericEventArgs<PointerEventData> e)
		{
			// Adds this frame's pointer movement to the current position.
			Vector2 position = RectTransform.anchoredPosition + e.EventData.delta;
			if (containToParentBounds && RectTransform.parent is RectTransform parent)
			{
				// Example: parent 800 wide, rect 300 wide gives maxX 250, so x is clamped to
				// -250..250; a rect wider than its parent gets 0 and stays put on that axis.
				float maxX = Mathf.Max(0, (parent.rect.width - RectTransform.rect.width) / 2);
				float maxY = Mathf.Max(0, (parent.rect.height - RectTransform.rect.height) / 2);
				position = new Vector2(Mathf.Clamp(position.x, -maxX, maxX), Mathf.Clamp(position.y, -maxY, maxY));
			}
			RectTransform.anchoredPosition = position;
		}
	}
}
