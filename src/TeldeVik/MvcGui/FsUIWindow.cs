/*
 * A view that can add drag and resize behaviour in Awake, depending on inspector flags, and
 * toggles its own Canvas on show and hide.
 */
using UnityEngine;

namespace TeldeVik.MvcGui
{
	public class FsUIWindow : FsUIView
	{
		public bool isDraggable;
		public RectTransform dragHandle;
		public bool containToParentBounds;
		
		public bool isResizable;
		public RectTransform resizeHandlePrefab;
		public Vector2 minSize;
		public Vector2 maxSize;

		private Canvas canvas;
        
		protected override void Awake()
		{
			base.Awake();
            
			if (isDraggable)
			{
				SetDraggable();
			}

			if (isResizable)
			{
				// The resize component gets the handle prefab and the min and max size limits.
				SetResizable();
			}

			// This can be null when the object has no Canvas, and Show and Hide then skip the
			// toggle.
			canvas = GetComponent<Canvas>();
		}

		protected void SetDraggable()
		{
			FsUIDraggable fsDrag = gameObject.AddComponent<FsUIDraggable>();
			fsDrag.dragHandleRectTransform = dragHandle;
			fsDrag.InitializeDraggable(containToParentBounds);
		}

		protected void SetResizable()
		{
			FsUIResizable fsResize = gameObject.AddComponent<FsUIResizable>();
			fsResize.InitializeResizeHandle(resizeHandlePrefab, minSize, maxSize);
		}
		
		public override void Show()
		{
			if (canvas != null)
			{
				// The canvas is enabled before the base show so the view can render while it
				// appears.
				canvas.enabled = true;
			}
			
			base.Show();
		}

		public override void Hide()
		{
			base.Hide();
			
			if (canvas != null)
			{
				// The canvas is disabled only after the base hide has been called.
				canvas.enabled = false;
			}
		}
	}
}
