/*
 * Rotates a view in from an offset back to a stored rotation, and rotates it out to that stored
 * rotation plus another offset.
 */
using DG.Tweening;
using UnityEngine;

namespace TeldeVik.MvcGui
{
	public class FsUIRotateTransition : FsUITransitionComponent
	{
		[Header("Transition IN Rotate Settings")]
		public Vector3 transitionInRotationOffset;
        
		[Header("Transition OUT Rotate Settings")]
		public Vector3 transitionOutRotationOffset;

		private bool originalRotationSet;
		private Vector3 originalRotation;

		private void SetOriginalRotation()
		{
			originalRotationSet = true;
			// Reads the euler angles of the GameObject this component is on, not those of the view
			// passed to the tweener methods.
			originalRotation = transform.eulerAngles;
		}
		
		public override Tweener GetTransitionInTweener(FsUIView uiView)
		{
			// make sure we set the original rotation only once
			if (!originalRotationSet)
			{
				SetOriginalRotation();
			}

			Vector3 endValue = originalRotation;
		
			// With a stored rotation of (0,0,0) and in offset (0,0,90), the view is set to 90
			// degrees and turns back to 0.
			uiView.rectTransform.eulerAngles =  originalRotation + transitionInRotationOffset;
            
			Tweener tweenerIn = uiView.rectTransform.DORotate (endValue, transitionInDuration);
			ApplyTransitionInSettings(tweenerIn);

			return tweenerIn;
		}

		public override Tweener GetTransitionOutTweener(FsUIView uiView)
		{
			// The stored rotation is set only by the in-tweener, so before any in-tween it is
			// still the zero vector.
			Vector3 endValue = originalRotation + transitionOutRotationOffset;
			
			Tweener tweenerOut = uiView.rectTransform.DORotate (endValue, transitionOutDuration);
			ApplyTransitionOutSettings(tweenerOut);
            
			return tweenerOut;
		}
	}
}
