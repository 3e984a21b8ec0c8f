/*
 * Base class for typed table cells. A pointer click raises OnTableViewCellClicked with the cell's
 * Index, which the generic data source listens to, and subclasses fill the cell from one data item
 * in UpdateCell.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;


namespace TeldeVik.MvcGui
{
    public class FsUIGenericTableViewCell<T> : FsUITableViewCell, IPointerClickHandler
    {
        public event EventHandler<GenericEventArgs<int>> OnTableViewCellClicked;

        public virtual void UpdateCell(T t)
        {
        }

        /// <summary>
        /// The data source calls this when a cell is reused or destroyed, so a reused cell does not
        /// keep an old selection.
        /// </summary>
        public virtual void RecycleCell()
        {
            SetDeselected();
        }

        public virtual void DestroyCell()
        {
            GameObject.Destroy(gameObject);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            OnCellClicked();
        }

        protected virtual void OnCellClicked()
        {
            if (OnTableViewCellClicked != null)
            {
                OnTableViewCellClicked(this, new GenericEventArgs<int>(Index));
            }
        }
    }
}
