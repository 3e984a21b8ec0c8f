/*
 * Abstract base for transition components: it holds the inspector durations, delays and eases, and
 * subclasses build a DOTween tweener for a view.
 */
using DG.Tweening;
using UnityEngine;

namespace TeldeVik.MvcGui
{
	public abstract class FsUITransitionComponent : MonoBehaviour
	{
		public bool transitionEnabled = true;
        
		[Header("Transition IN Settings")]
		public float transitionInDuration = 0.5f;
		public float transitionInDelay;
		public Ease transitionInEaseType = Ease.Linear;

		[Header("Transition OUT Settings")]
		public float transitionOutDuration = 0.5f;
		public float transitionOutDelay;
		public Ease transitionOutEaseType = Ease.Linear;

		
		/// <summary>
		/// Subclasses create the tweener using the matching duration and then pass it to the
		/// matching Apply method.
		/// </summary>
		public abstract Tweener GetTransitionInTweener(FsUIView uiView);
		public abstract Tweener GetTransitionOutTweener(FsUIView uiView);

		/// <summary>
		/// apply general transitionin settings based on the attributes in de inspector
		/// </summary>
		protected void ApplyTransitionInSettings(Tweener tweener)
		{
			// Delay and ease are chained onto the same tweener the subclass already created.
			tweener.SetDelay(transitionInDelay).SetEase(transitionInEaseType);
		}

		protected void ApplyTransitionOutSettings(Tweener tweener)
		{
			tweener.SetDelay(transitionOutDelay).SetEase(transitionOutEaseType);
		}
	}
}
