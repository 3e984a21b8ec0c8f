/*
 * A table cell view that stores its row index and forwards selection changes to an optional
 * selectable component. DebugIsSelected mirrors the last call so it can be seen in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace TeldeVik.MvcGui
{
	public class FsUITableViewCell : FsUIView
	{
		public bool DebugIsSelected = false;

		public int Index {
			get;
			protected set;
		}

		/// <summary>
		/// Internal, so only code in this assembly can renumber a cell.
		/// </summary>
		internal void SetIndex (int index)
		{
			Index = index;
		}

		public FsUITableViewCellSelectable selectable;

		public virtual void SetSelected()
		{	
			if(selectable != null) 
				selectable.SetSelected();

			DebugIsSelected = true;
		}

		public virtual void SetDeselected()
		{			
			if(selectable != null)
				selectable.SetDeselected();

			DebugIsSelected = false;
		}

	}
}
