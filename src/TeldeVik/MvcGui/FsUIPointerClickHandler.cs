/*
 * Passes Unity's pointer click on this object on to the OnPointerClicked C# event, with the
 * PointerEventData wrapped in GenericEventArgs. When nobody subscribes, the click is ignored.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeldeVik.MvcGui
{
    public class FsUIPointerClickHandler : FsUIIEventHandler, IPointerClickHandler
    {
        public event EventHandler<GenericEventArgs<PointerEventData>> OnPointerClicked;

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (OnPointerClicked != null)
            {
                OnPointerClicked(this, new GenericEventArgs<PointerEventData>(eventData));
            }
        }
    }
}
