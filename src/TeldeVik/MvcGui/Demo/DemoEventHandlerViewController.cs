/*
 * Shows how pointer, scroll and drag events reach a view controller. When the view loads, one
 * handler component per event kind is attached to the main panel and its events are subscribed to
 * methods here. Each of those methods only logs its own name, so the console shows which events
 * fire and in what order.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TeldeVik.MvcGui.Demo 
{
	public class DemoEventHandlerViewController : FsUIViewController 
	{
		protected override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			// AddEventHandler returns the attached handler, so its event can be subscribed to in
			// the same expression.
			mainPanel.AddEventHandler<FsUIPointerClickHandler> ().OnPointerClicked += HandleOnPointerClicked;
			mainPanel.AddEventHandler<FsUIPointerEnterHandler> ().OnPointerEntered += HandleOnPointerEntered;
			mainPanel.AddEventHandler<FsUIPointerExitHandler> ().OnPointerExited += HandleOnPointerExited;
			mainPanel.AddEventHandler<FsUIPointerDownHandler> ().OnPointerDowned += HandleOnPointerDowned;
			mainPanel.AddEventHandler<FsUIPointerUpHandler> ().OnPointerUpped += HandleOnPointerUpped;
			mainPanel.AddEventHandler<FsUIScrollHandler> ().OnScrolled += HandleOnScrolled;

			// The drag handler is kept in a local because three of its events are subscribed.
			FsUIDragHandler dragHandler = mainPanel.AddEventHandler<FsUIDragHandler> ();
			dragHandler.OnDragBegan += HandleOnDragBegan;
			dragHandler.OnDragged += HandleOnDragged;
			dragHandler.OnDragEnded += HandleOnDragEnded;
		}

		void HandleOnPointerClicked (object sender, GenericEventArgs<PointerEventData> e)
		{
			UnityEngine.Debug.Log ("HandleOnPointerClicked");
		}

		void HandleOnPointerEntered (object sender, GenericEventArgs<PointerEventData> e)
		{
			UnityEngine.Debug.Log ("HandleOnPointerEntered");
		}

		void HandleOnPointerExited (object sender, GenericEventArgs<PointerEventData> e)
		{
			UnityEngine.Debug.Log ("HandleOnPointerExited");
		}

		void HandleOnPointerDowned (object sender, GenericEventArgs<PointerEventData> e)
		{
			UnityEngine.Debug.Log ("HandleOnPointerDowned");
		}

		void HandleOnPointerUpped (object sender, GenericEventArgs<PointerEventData> e)
		{
			UnityEngine.Debug.Log ("HandleOnPointerUpped");
		}

		void HandleOnScrolled (object sender, GenericEventArgs<PointerEventData> e)
		{
			UnityEngine.Debug.Log ("HandleOnScrolled");
		}

		void HandleOnDragBegan (object sender, GenericEventArgs<PointerEventData> e)
		{
			UnityEngine.Debug.Log ("HandleOnDragBegan");
		}

		void HandleOnDragEnded (object sender, GenericEventArgs<PointerEventData> e)
		{
			UnityEngine.Debug.Log ("HandleOnDragEnded");
		}

		void HandleOnDragged (object sender, GenericEventArgs<PointerEventData> e)
		{
			UnityEngine.Debug.Log ("HandleOnDragged");
		}

	}
}
