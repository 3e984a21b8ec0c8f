/*
 * Passes Unity's pointer enter on this object on to the OnPointerEntered C# event, with the
 * PointerEventData wrapped in GenericEventArgs. When nobody subscribes, the enter is ignored.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeldeVik.MvcGui
{
    public class FsUIPointerEnterHandler : FsUIIEventHandler, IPointerEnterHandler
    {
        public event EventHandler<GenericEventArgs<PointerEventData>> OnPointerEntered;

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            if (OnPointerEntered != null)
            {
                OnPointerEntered(this, new GenericEventArgs<PointerEventData>(eventData));
            }
        }
    }
}
