/*
 * Hides the vertical scrollbar when the scroll content fits inside the view, and widens the view
 * by the scrollbar's width to take over its space. The check runs once at Start, and again on each
 * size change when monitorSize is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeldeVik.MvcGui
{
	public class FsUIScrollView : FsUIView
	{
		public bool monitorSize = false;

		public Scrollbar scrollBar;

		RectTransform myRectTransform;

		protected override void Start ()
		{
			base.Start ();

			myRectTransform = GetComponent<RectTransform> ();

			CheckScrollBarSize ();
		}

		void OnRectTransformDimensionsChange ()
		{
			if (monitorSize)
				CheckScrollBarSize ();
		}

		void CheckScrollBarSize ()
		{
			var viewHeight = myRectTransform.rect.height;

			var scrollCont = GetComponent<ScrollRect> ().content;
			var scrollbarRec = scrollBar.GetComponent<RectTransform> ();

			var scrollRectHeight = scrollCont.rect.height;

			// The activeSelf test makes the widening happen at most once. For example, with a view
			// 400 high, content 350 high, a view 300 wide and a scrollbar 20 wide, the view
			// becomes 320 wide. Nothing here shows the scrollbar again.
			if (viewHeight >= scrollRectHeight && scrollBar.gameObject.activeSelf) {
				scrollBar.gameObject.SetActive (false);
				myRectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, myRectTransform.rect.width + scrollbarRec.rect.width);
			}
		}
	}
}
