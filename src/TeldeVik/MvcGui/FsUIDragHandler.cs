/*
 * Turns Unity's begin-drag, drag and end-drag callbacks on its object into C# events, which
 * FsUIDraggable and FsUIResizable subscribe to.
 */
using System;
using UnityEngine.EventSystems;

namespace TeldeVik.MvcGui
{
	public class FsUIDragHandler : FsUIIEventHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public event EventHandler<GenericEventArgs<PointerEventData>> OnDragBegan;
		public event EventHandler<GenericEventArgs<PointerEventData>> OnDragged;
		public event EventHandler<GenericEventArgs<PointerEventData>> OnDragEnded;

		/// <summary>
		/// Explicit implementations: the event system calls them, yet they are not public methods;
		/// with no subscriber nothing is raised.
		/// </summary>
		void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
		{
			OnDragBegan?.Invoke(this, new GenericEventArgs<PointerEventData>(eventData));
		}

		void IDragHandler.OnDrag(PointerEventData eventData)
		{
			OnDragged?.Invoke(this, new GenericEventArgs<PointerEventData>(eventData));
		}

		void IEndDragHandler.OnEndDrag(PointerEventData eventData)
		{
			OnDragEnded?.Invoke(this, new GenericEventArgs<PointerEventData>(eventData));
		}
	}
}
