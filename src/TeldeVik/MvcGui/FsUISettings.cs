/*
 * Serializable settings that hold resource names for shared UI prefabs, plus an optional object
 * that carries the default transition components.
 */
using UnityEngine;

namespace TeldeVik.MvcGui
{
	[System.Serializable]
	public class FsUISettings
	{
		public bool debugMode;
		public string autoSizeButton = "AutoSizeButton";
		public string fullscreenMask = "FullscreenMask";
		public string popup = "Popup";
		public string popupViewController = "PopupViewController";
		public string scrollbarVertical = "ScrollbarVertical";
		/// <summary>
		/// FsUITableView loads this name through ResourceCache when it has no separator prefab
		/// assigned.
		/// </summary>
		public string tableViewSeparator = "TableViewSeparator";
		public GameObject defaultTransition;

		/// <summary>
		/// Returns null when no default transition object is set; otherwise returns every
		/// FsUITransitionComponent on that object.
		/// </summary>
		public FsUITransitionComponent[] GetDefaultTransitions ()
		{
			if(defaultTransition == null)
				return null;
			
			return defaultTransition.GetComponents<FsUITransitionComponent>();
		}
	}
}
