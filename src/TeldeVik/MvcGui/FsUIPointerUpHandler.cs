/*
 * Passes Unity's pointer up on this object on to the OnPointerUpped C# event, with the
 * PointerEventData wrapped in GenericEventArgs. When nobody subscribes, the release is ignored.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeldeVik.MvcGui
{
    public class FsUIPointerUpHandler : FsUIIEventHandler, IPointerUpHandler
    {
        public event EventHandler<GenericEventArgs<PointerEventData>> OnPointerUpped;

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            if (OnPointerUpped != null)
            {
                OnPointerUpped(this, new GenericEventArgs<PointerEventData>(eventData));
            }
        }
    }
}
