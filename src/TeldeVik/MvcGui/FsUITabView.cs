/*
 * Marker subclass of FsUIView. FsUIView.SearchSubViews skips tab views as sub views, so the tab
 * controller alone shows and hides them.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TeldeVik.MvcGui
{
	public class FsUITabView : FsUIView
	{
	}
}
