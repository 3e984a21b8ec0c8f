/*
 * Passes Unity's scroll over this object on to the OnScrolled C# event, with the PointerEventData
 * wrapped in GenericEventArgs. When nobody subscribes, the scroll is ignored.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeldeVik.MvcGui
{
    public class FsUIScrollHandler : FsUIIEventHandler, IScrollHandler
    {
        public event EventHandler<GenericEventArgs<PointerEventData>> OnScrolled;

        void IScrollHandler.OnScroll(PointerEventData eventData)
        {
            if (OnScrolled != null)
            {
                OnScrolled(this, new GenericEventArgs<PointerEventData>(eventData));
            }
        }
    }
}
