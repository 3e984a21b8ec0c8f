/*
 * Event argument types for the library's events. Each keeps the values given to its constructor in
 * properties that only the constructor sets. GenericEventArgs wraps any payload, as
 * FsUIDragHandler does with PointerEventData.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeldeVik.MvcGui
{
	/// <summary>
	/// The payload is exposed as EventData.
	/// </summary>
	public class GenericEventArgs<T> : EventArgs
	{
		public T EventData { get; private set; }

		public GenericEventArgs(T eventData)
		{
			EventData = eventData;
		}
	}

	/// <summary>
	/// Carries the view controller the event is about.
	/// </summary>
	public class FsViewControllerEventArgs : EventArgs
	{
		public FsUIViewController ViewController { get; private set; }

		public FsViewControllerEventArgs(FsUIViewController viewController)
		{
			ViewController = viewController;
		}
	}

	/// <summary>
	/// Carries the tab the event is about.
	/// </summary>
	public class FsUITabEventArgs : EventArgs
	{
		public FsUITab Tab { get; private set; }

		public FsUITabEventArgs(FsUITab tab)
		{
			Tab = tab;
		}
	}

	/// <summary>
	/// Carries a cell index and its data of type T as given to the constructor.
	/// </summary>
	public class FsUIGenericTableViewCellClicked<T> : EventArgs
	{
		public int Index { get; private set; }
		public T Data { get; private set; }

		public FsUIGenericTableViewCellClicked(int index, T data)
		{
			Index = index;
			Data = data;
		}
	}

	/// <summary>
	/// Delta is the pinch scale since it started, DeltaPosition the move of the pinch point.
	/// </summary>
	public class FsUIPinchEventArgs : EventArgs
	{
		public float Delta { get; private set; }
		public Vector2 Position { get; private set; }
		public Vector2 DeltaPosition { get; private set; }

		public FsUIPinchEventArgs(float delta, Vector2 position, Vector2 deltaPosition)
		{
			Delta = delta;
			Position = position;
			DeltaPosition = deltaPosition;
		}
	}

	/// <summary>
	/// Not an EventArgs: a plain holder pairing pointer data with which pointer it is and how many
	/// pointers are active.
	/// </summary>
	public class MultiTouchPointerEventData
	{
		public PointerEventData PointerEventData { get; private set; }
		public bool IsFirstPointer { get; private set; }
		public bool IsSecondPointer { get; private set; }
		/// <summary>
		/// A count given by the caller, not computed here.
		/// </summary>
		public int AmountActivePointers { get; private set; }

		public MultiTouchPointerEventData(PointerEventData pointerEventData, bool isFirstPointer, bool isSecondPointer, int amountActivePointers)
		{
			PointerEventData = pointerEventData;
			IsFirstPointer = isFirstPointer;
			IsSecondPointer = isSecondPointer;
			AmountActivePointers = amountActivePointers;
		}
	}
}
