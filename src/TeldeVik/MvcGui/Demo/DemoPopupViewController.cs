/*
 * Opens three kinds of popup through the singleton view manager, one per button. The first gets a
 * title, message, an Ok button with a callback and a cancel button, then is shown explicitly. The
 * other two pass 3 to SetAutoClose, and the last loads a popup by the name "CustomPopup" instead
 * of the default one.
 */
using TeldeVik.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace TeldeVik.MvcGui.Demo 
{
	public class DemoPopupViewController : FsUIViewController 
	{
		public Button btnOpenPopup;
		public Button btnOpenPopupAutoClose;
		public Button btnOpenCustomPopup;

		protected override void Start ()
		{
			base.Start ();

			// Wired in Start, which runs once per component, and never removed.
			btnOpenPopup.onClick.AddListener (HandleOpenPopupButtonClick);
			btnOpenPopupAutoClose.onClick.AddListener (HandleOpenPopupAutoCloseButtonClick);
			btnOpenCustomPopup.onClick.AddListener (HandleOpenCustomPopupButtonClick);
		}

		private void HandleOpenPopupButtonClick()
		{
			FsUIPopupViewController popup = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup (true);
			popup.SetTitle ("test message");
			popup.SetMessage ("this is a test message. this is a test message. this is a test message. this is a test message. this is a test message.");

			// The callback runs when Ok is clicked; the trailing true is passed straight to
			// AddButton.
			popup.AddButton ("Ok", delegate
			{
				Debug.Log("ok");
			}, true);
			popup.AddCancelButton ("Cancel");
			popup.Show();
		}

		private void HandleOpenPopupAutoCloseButtonClick()
		{
			FsUIPopupViewController popup = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup (true);
			popup.SetTitle ("test message");
			popup.SetMessage ("this popup will auto close in a few seconds...");
			popup.SetAutoClose (3);
		}

		private void HandleOpenCustomPopupButtonClick()
		{
			// Same as the default popup, but the named overload picks which popup to open.
			FsUIPopupViewController popup = SingletonGameObject<FsUIViewManager>.Instance.OpenPopup ("CustomPopup", true);
			popup.SetMessage ("this popup will auto close in a few seconds...");
			popup.SetAutoClose (3);
		}
	}
}
