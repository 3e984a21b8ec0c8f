/*
 * Tracks the pointers pressed on this UI element and turns them into drag and pinch events. The
 * pointers present when a second one goes down become the two pinch fingers, and the pinch starts
 * there. While exactly two pointers are held, each drag of either finger raises OnPinch with the
 * scale measured against the fingers' starting distance. Each drag step is also forwarded with a
 * flag saying whether the pointer is the first or second finger, plus the number of pointers down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;


namespace TeldeVik.MvcGui
{
    public class FsUIMultiTouchHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public event EventHandler<GenericEventArgs<MultiTouchPointerEventData>> OnDragBegan;
        public event EventHandler<GenericEventArgs<MultiTouchPointerEventData>> OnDragged;
        public event EventHandler<GenericEventArgs<MultiTouchPointerEventData>> OnDragEnded;
        public event EventHandler<FsUIPinchEventArgs> OnPinchStart;
        public event EventHandler<FsUIPinchEventArgs> OnPinch;

        /// <summary>
        /// Pointers that are currently down, in press order. Entries are removed when the pointer
        /// goes up.
        /// </summary>
        private List<FSTouch> pointers = new List<FSTouch>();
        /// <summary>
        /// -1 means that no finger holds this role.
        /// </summary>
        private int firstFingerId = -1;
        private int secondFingerId = -1;

        #region IPointerDownHandler
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            FSTouch t = new FSTouch();
            t.pointerId = eventData.pointerId;
            t.previousPosition = t.startPosition = t.currentPosition = eventData.position;
            pointers.Add(t);
            if (pointers.Count == 1)
            {
                firstFingerId = t.pointerId;
            }
            if (pointers.Count == 2)
            {
                // The first finger is read from the list again because the original first finger
                // may have lifted, leaving a different pointer at index 0.
                firstFingerId = pointers[0].pointerId;
                secondFingerId = t.pointerId;

                FSTouch firstFinger = pointers.Find(x => x.pointerId == firstFingerId);
                FSTouch secondFinger = pointers.Find(x => x.pointerId == secondFingerId);

                Vector2 pinchPoint = (firstFinger.currentPosition + secondFinger.currentPosition) / 2;

                // Scale 0 and a zero delta mark the start. pinchPoint is the midpoint of the two
                // fingers, so (100,200) and (300,400) give (200,300).
                OnPinchStart?.Invoke(this, new FsUIPinchEventArgs(0, pinchPoint, Vector2.zero));
            }
        }
        #endregion


        #region IPointerUpHandler
        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            // Only the matching role is cleared, the other finger keeps its role, and a third
            // pointer is not promoted into the empty role.
            if (eventData.pointerId == firstFingerId)
            {
                firstFingerId = -1;
            }
            if (eventData.pointerId == secondFingerId)
            {
                secondFingerId = -1;
            }
            pointers.RemoveAll(x => x.pointerId == eventData.pointerId);
        }
        #endregion

        #region IBeginDragHandler
        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            if (OnDragBegan != null)
            {
                // The finger flags are found by comparing ids, so a third pointer reports neither
                // role.
                MultiTouchPointerEventData multiTouchEventData = new MultiTouchPointerEventData(eventData, eventData.pointerId == firstFingerId, eventData.pointerId == secondFingerId, pointers.Count);
                OnDragBegan(this, new GenericEventArgs<MultiTouchPointerEventData>(multiTouchEventData));
            }
        }
        #endregion

        #region IEndDragHandler
        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            if (OnDragEnded != null)
            {
                MultiTouchPointerEventData multiTouchEventData = new MultiTouchPointerEventData(eventData, eventData.pointerId == firstFingerId, eventData.pointerId == secondFingerId, pointers.Count);
                OnDragEnded(this, new GenericEventArgs<MultiTouchPointerEventData>(multiTouchEventData));
            }
        }
        #endregion

        #region IDragHandler
        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            FSTouch t = pointers.Find(x => x.pointerId == eventData.pointerId);
            // previousPosition keeps the last drag position, so deltaPositionCustom is the
            // movement measured here, next to the event system's own delta. FSTouch is a class, so
            // these writes change the entry in the list.
            t.previousPosition = t.currentPosition;
            t.currentPosition = eventData.position;
            t.deltaPosition = eventData.delta;
            t.deltaPositionCustom = t.currentPosition - t.previousPosition;

            if (pointers.Count == 2)
            {

                // Only the two tracked fingers drive the pinch; dragging a third pointer does not.
                if (eventData.pointerId == firstFingerId || eventData.pointerId == secondFingerId)
                {
                    FSTouch firstFinger = pointers.Find(x => x.pointerId == firstFingerId);
                    FSTouch secondFinger = pointers.Find(x => x.pointerId == secondFingerId);


                    // The distance uses the press positions, so the scale is measured from the
                    // first touch and not from the last step.
                    float startDistance = Vector2.Distance(firstFinger.startPosition, secondFinger.startPosition);
                    // This midpoint uses the previous positions, so pointDelta covers only recent
                    // motion and not the motion since the press.
                    Vector2 startPinchPoint = (firstFinger.previousPosition + secondFinger.previousPosition) / 2;

                    float currentDistance = Vector2.Distance(firstFinger.currentPosition, secondFinger.currentPosition);
                    Vector2 currentPinchPoint = (firstFinger.currentPosition + secondFinger.currentPosition) / 2;


                    // Example: fingers pressed 100 apart and now 150 apart give a scale of 1.5. A
                    // midpoint that moved by (10,0) gives a pointDelta of (5,0), because the shift
                    // is halved.
                    float scale = currentDistance / startDistance;
                    Vector2 pointDelta = (currentPinchPoint - startPinchPoint) / 2;
                    OnPinch?.Invoke(this, new FsUIPinchEventArgs(scale, currentPinchPoint, pointDelta));
                }
            }

            // Raised for every drag, after any pinch, whether or not a pinch was reported.
            if (OnDragged != null)
            {
                MultiTouchPointerEventData multiTouchEventData = new MultiTouchPointerEventData(eventData, eventData.pointerId == firstFingerId, eventData.pointerId == secondFingerId, pointers.Count);
                OnDragged(this, new GenericEventArgs<MultiTouchPointerEventData>(multiTouchEventData));
            }
        }
        #endregion

    }

    /// <summary>
    /// Positions for a single pointer. FSTouch is a reference type, so entries found in the list
    /// can be updated in place.
    /// </summary>
    public class FSTouch
    {
        public int pointerId;
        public Vector2 startPosition;
        public Vector2 currentPosition;
        public Vector2 previousPosition;
        public Vector2 deltaPositionCustom;
        public Vector2 deltaPosition;
    }

}
