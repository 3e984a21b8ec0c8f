/*
 * Passes Unity's pointer down on this object on to the OnPointerDowned C# event, with the
 * PointerEventData wrapped in GenericEventArgs. When nobody subscribes, the press is ignored.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeldeVik.MvcGui
{
    public class FsUIPointerDownHandler : FsUIIEventHandler, IPointerDownHandler
    {
        public event EventHandler<GenericEventArgs<PointerEventData>> OnPointerDowned;

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (OnPointerDowned != null)
            {
                OnPointerDowned(this, new GenericEventArgs<PointerEventData>(eventData));
            }
        }
    }
}
