/*
 * Turns a prefab loaded from Resources into a popup, adds it to the canvas, shows it and lets
 * callers fill in a message and buttons. InstantiatePopup must run first, because it sets
 * mainPanel and looks up the widgets the other methods use. Each button added is keyed by its
 * RectTransform in buttonDict, so ClearButtons can destroy it later. Once the popup has been
 * hidden and has disappeared, its controller destroys itself, so each popup instance is used only
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TeldeVik.MvcGui
{
	public class FsUIPopupViewController : FsUIViewController
	{
		/// <summary>
		/// Maps each button's RectTransform to the action it was given, which may be null. The keys
		/// are what ClearButtons destroys.
		/// </summary>
		public Dictionary<RectTransform, Action> buttonDict = new Dictionary<RectTransform, Action> ();

		public Text lblMessage;
		public Button btnOk;
		public RectTransform ButtonPanel;

		public void InstantiatePopup(string popupPrefabName)
		{
			FsUIView view = GameObject.Instantiate (Resources.Load<FsUIView> (popupPrefabName));
			AddToCanvas (view);
			mainPanel = view;

			// The view is shown before AutoFindWidgets runs, so the lookup sees the view while its
			// object is active.
			Show ();
			AutoFindWidgets (mainPanel);
			SetClosable ();

			// The OK button found in the prefab is registered here so that the ClearButtons call
			// below destroys it. The popup therefore starts with no buttons, and AddButton
			// supplies them all.
			if (btnOk != null)
				buttonDict.Add (btnOk.transform as RectTransform, null);

			ClearButtons ();
		}

		protected override void ViewDidDisappear ()
		{
			base.ViewDidDisappear ();
			// Destroying the controller here means a hidden popup can't be shown again.
			DestroyViewController ();
		}

		public virtual void SetMessage (string message)
		{
			lblMessage.text = message;

			// Marks the layout for rebuild so that a longer or shorter message can resize the
			// popup.
			LayoutRebuilder.MarkLayoutForRebuild (transform as RectTransform);
		}

		public override void Hide ()
		{
			base.Hide ();

		}


		public void AddCancelButton (string label)
		{
			// Passing a null action gives a button that only closes the popup.
			AddButton (label, null, true);
		}

		public void AddButton (string label, Action action, bool autoClose = true)
		{
			Button btn = FsUIViewManager.Instance.CreateAutoSizeButton ();

			btn.transform.SetParent (ButtonPanel, false);


			// In both branches the button is disabled after its first click, so the action runs at
			// most once. With autoClose, the popup also hides after the action.
			if (autoClose) {
				var actionWithClose = new Action (() => {
					if (action != null)
						action ();

					btn.interactable = false;
					Hide ();
				});

				// Removes any listeners already on the newly created button, so a click runs only
				// the handler added here.
				btn.onClick.RemoveAllListeners ();
				btn.onClick.AddListener (() => {
					actionWithClose ();
				});
			} else {
				btn.onClick.RemoveAllListeners ();
				btn.onClick.AddListener (() => {
					if (action != null)
						action ();
					btn.interactable = false;
				});
			}

			SetButtonText (btn, label);

			buttonDict.Add (btn.transform as RectTransform, action);
		}

		protected virtual void SetButtonText (Button button, string text)
		{
			button.GetComponentInChildren<Text> ().text = text;
		}

		public void ClearButtons ()
		{
			foreach (var item in buttonDict) {
				GameObject.Destroy (item.Key.gameObject);
			}
			buttonDict.Clear ();
		}

		/// <summary>
		/// Resets both axes of the anchored position to zero, not just the vertical one.
		/// </summary>
		public void CenterVertically ()
		{
			(mainPanel.transform as RectTransform).anchoredPosition = new Vector2 (0, 0);
		}


		public void SetAutoClose (float timeToLive)
		{
			// Uses WaitForSecondsRealtime, so a paused Time.timeScale does not delay the hide.
			StartCoroutine (WaitForAutoHide (timeToLive));
		}

		IEnumerator WaitForAutoHide (float timeToLive)
		{
			yield return new WaitForSecondsRealtime (timeToLive);
			Hide ();
		}
	}
}
