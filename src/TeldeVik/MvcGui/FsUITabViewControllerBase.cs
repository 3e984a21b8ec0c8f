/*
 * Keeps a set of tabs mutually exclusive. In Awake it adds a ToggleGroup to mainPanel, groups
 * every tab's toggle into it and routes toggle changes to CheckTab. When the view appears, the tab
 * states are set from defaultTab or from the toggles' current state. When it disappears, every tab
 * is disabled. A subclass must fill tabsBase before base.Awake runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace TeldeVik.MvcGui
{
	public abstract class FsUITabViewControllerBase : FsUIViewController
	{
		public bool enableTabAtAppear = true;
		public bool allowTabSwitchOff = false;
		/// <summary>
		/// While false, CheckTab ignores every request and the tab buttons are not interactable.
		/// </summary>
		private bool tabControlEnabled = true;
		public int defaultTab = 0;

		public RectTransform tabContentContainer;	

		protected FsUITabBase[] tabsBase;

		protected override void Awake ()
		{
			base.Awake ();

			// The ToggleGroup keeps at most one tab button on. allowSwitchOff decides whether the
			// user can turn the active tab off.
			ToggleGroup tg = mainPanel.gameObject.AddComponent<ToggleGroup> ();
			tg.allowSwitchOff = allowTabSwitchOff;
			
			for (int i = 0; i < tabsBase.Length; i++) {
				FsUITabBase tab = tabsBase [i];
				
				if(tab.tabButton != null)
				{
					tab.tabButton.group = tg;


					// The lambda captures the tab declared in this iteration, so each listener
					// checks its own tab.
					tab.tabButton.onValueChanged.AddListener ((arg0) => {
						CheckTab (tab, arg0);
					});
				}
			}
		}

		protected override void ViewWillAppear ()
		{
			base.ViewWillAppear ();
			
			for (int i = 0; i < tabsBase.Length; i++) {
				FsUITabBase tab = tabsBase [i];				

				// With enableTabAtAppear, only the tab at index defaultTab is enabled; for
				// example, defaultTab 0 of three tabs enables tab 0 and disables tabs 1 and 2.
				// Otherwise each tab follows its toggle's current isOn.
				if (enableTabAtAppear) {
					CheckTab (tab, i == defaultTab);
				} else {		
				
					CheckTab (tab, tab.tabButton.isOn);
				}
			}			
		}

		protected override void ViewDidDisappear ()
		{
			// Tabs are disabled before the base disappear logic runs.
			foreach (var tab in tabsBase) {
				tab.DisableTab();
			}			

			base.ViewDidDisappear ();
		}

		private void CheckTab (FsUITabBase tab, bool tabEnabled)
		{
			if (!tabControlEnabled)
				return;

			// The other tabs are disabled before this one is enabled. Turning their toggles off
			// fires onValueChanged, which comes back here through the Awake listeners.
			if (tabEnabled) {
				foreach (var otherTab in tabsBase) {
					if(otherTab != tab)
						otherTab.DisableTab();
				}
				
				EnableTab (tab);				
			} else {
				DisableTab (tab);
			}				
		}

		protected virtual void EnableTab (FsUITabBase tab)
		{
			tab.EnableTab();
		}

		protected virtual void DisableTab (FsUITabBase tab)
		{	
			tab.DisableTab();
		}

		/// <summary>
		/// Blocks tab switches both from input and from code that goes through CheckTab.
		/// </summary>
		protected void DisableTabControl ()
		{
			tabControlEnabled = false;
			SetTabButtonsInteractable (tabControlEnabled);
		}

		protected void EnableTabControl ()
		{
			tabControlEnabled = true;
			SetTabButtonsInteractable (tabControlEnabled);
		}

		private void SetTabButtonsInteractable (bool newState)
		{
			for (int i = 0; i < tabsBase.Length; i++) {
				tabsBase [i].tabButton.interactable = newState;
			}
		}
	}
}
