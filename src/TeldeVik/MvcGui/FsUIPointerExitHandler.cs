/*
 * Passes Unity's pointer exit from this object on to the OnPointerExited C# event, with the
 * PointerEventData wrapped in GenericEventArgs. When nobody subscribes, the exit is ignored.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeldeVik.MvcGui
{
    public class FsUIPointerExitHandler : FsUIIEventHandler, IPointerExitHandler
    {
        public event EventHandler<GenericEventArgs<PointerEventData>> OnPointerExited;

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            if (OnPointerExited != null)
            {
                OnPointerExited(this, new GenericEventArgs<PointerEventData>(eventData));
            }
        }
    }
}
