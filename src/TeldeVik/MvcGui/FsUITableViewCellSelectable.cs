/*
 * A Selectable for table cells that keeps its highlight while the cell is marked selected, even
 * when focus or the pointer leaves. It does this by ignoring deselect events and pointer exits
 * while cellSelected is true. State colors come from the ColorBlock and are faded onto the target
 * graphic and every graphic in graphicsToColor. Only the ColorTint transition is supported.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace TeldeVik.MvcGui
{	
	public class FsUITableViewCellSelectable : Selectable
	{
		public float fadeDuration = 0.25f;
		public UnityEngine.UI.Graphic[] graphicsToColor;

		public bool cellSelected = false;

		public Color HighlightColor;
		public Color NormalColor;

		public void SetSelected()
		{
            // The flag is set before Select so that later deselect events from the EventSystem are
            // ignored.
            cellSelected = true;
            Select();
        }

		public void SetDeselected()
		{			
			cellSelected = false;

			// Calls the base handler directly to drop the selected look now; the override below
			// would block it while the flag was still set.
			base.OnDeselect (new BaseEventData (EventSystem.current));
		}

		public override void OnDeselect (BaseEventData eventData)
		{
			// While the cell is selected, a deselect from the EventSystem, such as clicking
			// elsewhere, is ignored.
			if (!cellSelected)
				base.OnDeselect (eventData);
		}

		public override void OnPointerExit(PointerEventData eventData)
		{			
			base.OnPointerExit (eventData);
			

			// An unselected cell goes back to the normal color at once when the pointer leaves it.
			if (!cellSelected)
				DoStateTransition (SelectionState.Normal, true);
		}

		protected override void DoStateTransition(SelectionState state, bool instant)
		{
			Color color;

			switch (state) {
				case SelectionState.Normal:
					color = colors.normalColor;
					break;

				case SelectionState.Highlighted:
					color = colors.highlightedColor;
					break;

				case SelectionState.Pressed:
					color = colors.pressedColor;
					break;

				case SelectionState.Disabled:
					color = colors.disabledColor;
					break;

				// Any state not listed above tints to black.
				default:
					color = Color.black;
					break;
			}

			// The color is chosen first, but no tween starts on an inactive object.
			if (!gameObject.activeInHierarchy)
				return;

			switch (transition) {
				
				case Selectable.Transition.ColorTint:
					StartColorTween(color * colors.colorMultiplier, instant);
					break;
				
				default:
					// Any transition mode other than ColorTint throws.
					throw new System.NotSupportedException();
			}
		}

		private void StartColorTween(Color targetColor, bool instant)
		{			
			// With instant, the fade takes zero seconds. Both calls ignore time scale and fade
			// alpha as well as color.
			if (targetGraphic != null)
				targetGraphic.CrossFadeColor(targetColor, instant ? 0f : colors.fadeDuration, true, true);

			foreach (UnityEngine.UI.Graphic g in graphicsToColor)
			{
				g.CrossFadeColor(targetColor, instant ? 0f : colors.fadeDuration, true, true);
			}
		}

	}
}
