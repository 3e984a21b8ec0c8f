/*
 * Slides a view into place from an offset and slides it away by another offset, tweening the
 * RectTransform's anchored position.
 */
using DG.Tweening;
using UnityEngine;

namespace TeldeVik.MvcGui
{
	public class FsUIMoveTransition : FsUITransitionComponent
	{
		[Header("Transition IN Move Settings")]
		public Vector2 transitionInAnchorOffset;
        
		[Header("Transition OUT Move Settings")]
		public Vector2 transitionOutAnchorOffset;

		public override Tweener GetTransitionInTweener(FsUIView uiView)
		{
			uiView.InitializeOriginalPosition();
			
			Vector2 endValue = uiView.GetOriginalPosition();

			// The view jumps to its offset start before the tween. For example, original (0,0)
			// with in offset (0,-200) starts at (0,-200) and slides to (0,0).
			uiView.rectTransform.anchoredPosition = endValue + transitionInAnchorOffset;
            
			Tweener tweenerIn = uiView.rectTransform.DOAnchorPos (endValue, transitionInDuration);
			ApplyTransitionInSettings(tweenerIn);
            
			return tweenerIn;
		}

		public override Tweener GetTransitionOutTweener(FsUIView uiView)
		{
			// The out target is relative to the current position, not the original one, so (0,0)
			// with out offset (300,0) ends at (300,0).
			Vector2 endValue = uiView.rectTransform.anchoredPosition + transitionOutAnchorOffset;
			
			Tweener tweenerOut = uiView.rectTransform.DOAnchorPos (endValue, transitionOutDuration);
			ApplyTransitionOutSettings(tweenerOut);
            
			return tweenerOut;
		}
	}
}
