/*
 * Concrete tab controller for FsUITab entries. It adds a virtual hook and an event that fire after
 * a tab is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

namespace TeldeVik.MvcGui
{
	public class FsUITabViewController : FsUITabViewControllerBase
	{
		public FsUITab[] tabs;

		public event EventHandler<FsUITabEventArgs> OnTabChanged;

		protected override void Awake ()
		{
            // Must be assigned before base.Awake runs, because the base Awake loops over tabsBase
            // to wire up the toggles.
            tabsBase = tabs;

			base.Awake ();
		}
		   
		protected override void EnableTab (FsUITabBase tab)
		{
			base.EnableTab (tab);

			// The cast holds because tabsBase is set to the FsUITab array in Awake.
			FsUITab castedTab = (FsUITab)tab;
			TabDidChange (castedTab);

            // Subclasses get TabDidChange before outside handlers receive the event.
            if (OnTabChanged != null)
                OnTabChanged(this, new FsUITabEventArgs(castedTab));
		}

		protected override void DisableTab (FsUITabBase tab)
		{
			base.DisableTab (tab);
		}

		protected virtual void TabDidChange(FsUITab newTab)
		{
		}
	}
}
