/*
 * Fades a view in or out by tweening the alpha of the CanvasGroup on the view's GameObject, adding
 * one if there is none. Delay and ease come from the base class settings.
 */
using DG.Tweening;
using UnityEngine;

namespace TeldeVik.MvcGui
{
	public class FsUIFadeTransition : FsUITransitionComponent
	{
		public override Tweener GetTransitionInTweener(FsUIView uiView)
		{
			CanvasGroup canvasGroup = uiView.gameObject.GetComponent<CanvasGroup>();
			if (canvasGroup == null)
			{
				canvasGroup = uiView.gameObject.AddComponent<CanvasGroup>();
				// A newly added CanvasGroup starts at Unity's default alpha of 1, so it is set to
				// 0 here so the fade to 1 starts from invisible.
				canvasGroup.alpha = 0.0f;
			}
			Tweener tweenerIn = canvasGroup.DOFade (1, transitionInDuration);
			ApplyTransitionInSettings(tweenerIn);
			
			return tweenerIn;
		}

		public override Tweener GetTransitionOutTweener(FsUIView uiView)
		{
			CanvasGroup canvasGroup = uiView.gameObject.GetComponent<CanvasGroup>();
			if (canvasGroup == null)
			{
				canvasGroup = uiView.gameObject.AddComponent<CanvasGroup>();
				// A new group is set fully opaque so the fade to 0 starts from visible.
				canvasGroup.alpha = 1.0f;
			}
			Tweener tweenerOut = canvasGroup.DOFade (0, transitionOutDuration);
			ApplyTransitionOutSettings(tweenerOut);
			
			return tweenerOut;
		}
	}
}
