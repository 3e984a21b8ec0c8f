/*
 * Reports both hover edges from one component. Unity's pointer enter and pointer exit are passed
 * on to OnPointerEntered and OnPointerExited, each with the PointerEventData wrapped in
 * GenericEventArgs.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TeldeVik.MvcGui
{
    public class FsUIPointerHoverHandler : FsUIIEventHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public event EventHandler<GenericEventArgs<PointerEventData>> OnPointerEntered;
        public event EventHandler<GenericEventArgs<PointerEventData>> OnPointerExited;


        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            if (OnPointerEntered != null)
            {
                OnPointerEntered(this, new GenericEventArgs<PointerEventData>(eventData));
            }
        }

        /// <summary>
        /// Enter and exit arrive as separate events, so a subscriber that needs to know whether the
        /// pointer is hovering must track that state itself.
        /// </summary>
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            if (OnPointerExited != null)
            {
                OnPointerExited(this, new GenericEventArgs<PointerEventData>(eventData));
            }
        }
    }
}
