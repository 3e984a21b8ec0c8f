/*
 * Builds and runs DOTween sequences that animate a view in or out. The constructor builds only the
 * sequence for the chosen direction from the view's transition components and from components
 * reached through its transition references, and the other sequence field stays null. Every
 * enabled tweener is inserted at time zero, so they run in parallel and the sequence lasts as long
 * as the longest one. Finishing a transition clears its sequence field and then runs the caller's
 * callback, while Cancel kills any running sequence without completing it.
 */
using System;
using UnityEngine;

using DG.Tweening;

namespace TeldeVik.MvcGui 
{
	public class FsUIViewTransitionController
	{
		private Sequence sequenceIn;
		private Sequence sequenceOut;

		public FsUIViewTransitionController(FsUIView uiView, Boolean transitionOut)
		{
			// A null view is only logged; the sequence is still built from it afterwards.
			if (uiView == null) {
				Debug.LogError ("uiview is NULL");
			}

			if (transitionOut) {
				InitializeTransitionOutSequence (uiView);
			} else {
				InitializeTransitionInSequence (uiView);
			}
		}

		public bool HasTransitionInTweeners()
		{
			// The duration is compared against float.Epsilon, so a sequence with no tweeners,
			// whose duration is zero, counts as having none.
			return (System.Math.Abs(GetTransitionInDuration()) > float.Epsilon);
		}

		public bool HasTransitionOutTweeners()
		{
			return (System.Math.Abs(GetTransitionOutDuration()) > float.Epsilon);
		}

		public virtual float GetTransitionInDuration()
		{
			return sequenceIn.Duration ();
		}

		public virtual float GetTransitionOutDuration()
		{
			return sequenceOut.Duration ();
		}

		/// <summary>
		/// Has an empty body, so calling it has no effect.
		/// </summary>
		public void AnimateTransition(FsUIViewController fromViewController, FsUIViewController toViewController)
		{
		}

		public void TransitionIn(FsUIView uiView)
		{
			TransitionIn (uiView, null);
		}

		public void TransitionIn(FsUIView uiView, Action onCompleteCallback)
		{
			// Registered on every call, so the completion handler from the latest call is the one
			// that runs. It clears the field before the callback, so the callback sees the
			// transition as finished.
			sequenceIn.OnComplete(() => { TransitionInComplete(); if(onCompleteCallback != null) {onCompleteCallback();}});
			sequenceIn.Play ();
		}

		public void TransitionOut(FsUIView uiView)
		{
			TransitionOut (uiView, null);
		}

		public void TransitionOut(FsUIView uiView, Action onCompleteCallback)
		{
			sequenceOut.OnComplete (() => { TransitionOutComplete(); if(onCompleteCallback != null) {onCompleteCallback();}});
			sequenceOut.Play ();
		}

		private void InitializeTransitionInSequence(FsUIView uiView)
		{
			sequenceIn = GetTransitionInSequence (uiView);
		}

		private void InitializeTransitionOutSequence(FsUIView uiView)
		{
			sequenceOut = GetTransitionOutSequence (uiView);
		}
			
		private Sequence GetTransitionInSequence(FsUIView uiView)
		{
			return GetTransitionSequence (uiView, false);
		}

		private Sequence GetTransitionOutSequence(FsUIView uiView)
		{
			return GetTransitionSequence (uiView, true);
		}

		private void TransitionInComplete()
		{
			sequenceIn = null;
		}

		private void TransitionOutComplete()
		{
			sequenceOut = null;
		}

		/// <summary>
		/// Builds the sequence for one direction; auto-kill lets DOTween dispose of it once it
		/// finishes.
		/// </summary>
		private Sequence GetTransitionSequence(FsUIView uiView, bool transitionOut)
		{
			Sequence sequence = DOTween.Sequence();
			sequence.SetAutoKill (true);

			FsUITransitionComponent[] transitions = GetTweeners (uiView);

			InsertTransitionTweeners (uiView, sequence, transitions, transitionOut);
			InsertReferencedTweeners (uiView, sequence, transitionOut);

			return sequence;
		}

		/// <summary>
		/// Adds extra tweeners at time zero to the already built in sequence, so the sequence must
		/// exist and not yet be finished.
		/// </summary>
		public void InsertTransitionInTweeners(FsUIView uiView, FsUITransitionComponent[] transitions)
		{
			InsertTransitionTweeners (uiView, sequenceIn, transitions, false);
		}

		public void InsertTransitionOutTweeners(FsUIView uiView, FsUITransitionComponent[] transitions)
		{
			InsertTransitionTweeners (uiView, sequenceOut, transitions, true);
		}

		private void InsertTransitionTweeners(FsUIView uiView, Sequence sequence, FsUITransitionComponent[] transitions, bool transitionOut)
		{
			if (transitions != null) {
				foreach (FsUITransitionComponent tweener in transitions) {
					// Disabled components are skipped, so they add nothing to the duration. For
					// example, enabled tweeners of 0.3s and 0.5s give a 0.5s sequence.
					if (tweener.transitionEnabled) {
						if (transitionOut) {
							// Insert at 0 starts every tweener together instead of one after
							// another.
							sequence.Insert (0, tweener.GetTransitionOutTweener (uiView)); 
						} else {
							sequence.Insert (0, tweener.GetTransitionInTweener (uiView));
						}
					}
				}
			}
		}

		private FsUITransitionComponent[] GetTweeners(FsUIView uiView)
		{
			//GetComponents retrieves all components in this object (that contains the UIView)
			return uiView.GetComponents<FsUITransitionComponent> ();
		}

		private void InsertReferencedTweeners(FsUIView uiView, Sequence sequence, bool transitionOut)
		{
			// Each reference contributes its own set of transition components, inserted by the
			// same rules as those on the view.
			FsUITransitionReference[] transitionReferences = uiView.GetComponents<FsUITransitionReference> ();
			foreach(FsUITransitionReference transitionRef in transitionReferences)
			{	
				InsertTransitionTweeners(uiView, sequence, transitionRef.GetTweeners(), transitionOut);
			}
		}

		/// <summary>
		/// Killing with false stops each sequence where it stands without completing it, so the
		/// completion callbacks do not run. Nulling the fields then marks both directions as having
		/// no active sequence.
		/// </summary>
		public void Cancel()
		{
			Debug.Log ("Transition Cancel");
			if (sequenceIn != null) {
				Debug.Log ("sequenceIn not null, kill it");
				sequenceIn.Kill (false);
				sequenceIn = null;
			}
			if (sequenceOut != null) {
				Debug.Log ("sequenceOut not null, kill it");
				sequenceOut.Kill (false);
				sequenceOut = null;
			}
		}
	}
}
