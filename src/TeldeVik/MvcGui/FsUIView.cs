/*
 * Base view with a visibility state that can be animated. Show and Hide set IsVisible at once,
 * cancel any running transition and start a new one. On hide, the GameObject is deactivated only
 * after the out transition finishes. Both cascade to the sub views found by SearchSubViews: Show
 * reaches only views flagged active, while Hide reaches them all. SearchSubViews must run before
 * the cascade does anything, because until then the list is null.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic; 
using UnityEngine.Events; 
using System;

namespace TeldeVik.MvcGui{
	public class FsUIView : MonoBehaviour {

		/// <summary>
		/// Guards originalPosition so it is recorded only on the first InitializeOriginalPosition
		/// call.
		/// </summary>
		bool originalPositionSet = false;
		Vector2 originalPosition;

		public bool IsVisible { get; private set; }
		public bool InTransition { get; protected set; }
		/// <summary>
		/// The transition cancelled when another Show or Hide starts while InTransition is true.
		/// </summary>
		FsUIViewTransitionController CurrentTransition { get; set; }
		[SerializeField, Tooltip("active views get auto shown when parent shows")]
		private bool isActiveView = true;

		private List<FsUIIEventHandler> uiEventHandlers = new List<FsUIIEventHandler>();

		//MonoBehaviours 
		protected virtual void Awake ()
		{			
		}

		protected virtual void Start ()
		{
		}

		//public methods
		public RectTransform rectTransform {
			get {				
				return transform as RectTransform;
			}
		}

		public void InitializeOriginalPosition() {
			if(originalPositionSet)
				return;
			originalPositionSet = true;
			originalPosition = ((RectTransform)transform).anchoredPosition;
			Debug.Log("SetOriginalPosition originalPosition: "+ originalPosition.ToString());
		}

		/// <summary>
		/// Returns zero until InitializeOriginalPosition has run. The Vector2 is widened with z =
		/// 0.
		/// </summary>
		public Vector3 GetOriginalPosition()
		{
			return originalPosition;
		}

		/// <summary>
		/// Does nothing when already visible; otherwise it runs a new in transition with no
		/// callback.
		/// </summary>
		public virtual void Show(){
			if(IsVisible)
				return;

			CancelCurrentTransition();

			FsUIViewTransitionController transition =
				new FsUIViewTransitionController(this, false);

			Show(transition, null);
		}
		
		public virtual void Show(FsUIViewTransitionController transition, Action onCompleteCallback){	
			
			FsUIViewManager.Instance.PrintDebug("UIVIEW Show " + name.ToString(), gameObject);
			
			if(IsVisible)
				return;

			gameObject.SetActive(true);
			// IsVisible turns true before the transition starts, so a second Show during the
			// animation is ignored.
			IsVisible = true;
			
			CancelCurrentTransition();

			if(transition != null){
				CurrentTransition = transition;
				InTransition = true;

				transition.TransitionIn(this, () => {
					// InTransition clears only when the transition reports completion or is
					// cancelled.
					InTransition = false;
					if(onCompleteCallback != null)
						onCompleteCallback();
				});
			}

			if(subViewsList != null)
				for (int i = 0; i < subViewsList.Count; i++) {
					// Sub views that were deactivated stay hidden when their parent shows.
					if(subViewsList[i].IsViewActive())
						subViewsList [i].Show();				
				}

			// Without a transition, the callback runs only after the sub views have been shown.
			if(transition == null && onCompleteCallback != null)
				onCompleteCallback();
		}

		public virtual void Hide(){
			if(!IsVisible)
				return;

			CancelCurrentTransition();         
			Hide(null);

		}
		
		public virtual void Hide(Action onCompleteCallback){
			if(!IsVisible)
				return;

			FsUIViewTransitionController transition = 
				new FsUIViewTransitionController(this, true);

			Hide(transition, onCompleteCallback);
		}
		
		public virtual void Hide(FsUIViewTransitionController transition, Action onCompleteCallback){
			
			if(!IsVisible)
				return;

			// Cleared before the animation, so the view counts as hidden while it fades out and
			// can be shown again at once.
			IsVisible = false;
			
			CancelCurrentTransition();

			if(transition != null){
				CurrentTransition = transition;
				InTransition = true;

				transition.TransitionOut(this, () => {
					// Deactivating in the completion callback keeps the object active until the
					// out animation has played.
					gameObject.SetActive(false);
					InTransition = false;
					if(onCompleteCallback != null)
						onCompleteCallback();
				});
			}
			else
				gameObject.SetActive(false);

			if(subViewsList != null)
				for (int i = 0; i < subViewsList.Count; i++) {
					// Sub views are hidden whatever their active flag is.
					subViewsList [i].Hide();				
				}

			if(transition == null && onCompleteCallback != null)
				onCompleteCallback();
		}

		/// <summary>
		/// Hides this view and its sub views immediately, with no transition or callback.
		/// </summary>
		public virtual void HideForced(){
			IsVisible = false;			
			gameObject.SetActive(false);

			if(subViewsList != null)
				for (int i = 0; i < subViewsList.Count; i++) {
					subViewsList [i].HideForced();				
				}
		}
		
		private void CancelCurrentTransition(){
			if(InTransition){
				CurrentTransition.Cancel();
				InTransition = false;
			}
		}

		/// <summary>
		/// Stays null until SearchSubViews runs; Show, Hide and HideForced all check for null.
		/// </summary>
		List<FsUIView> subViewsList;

		public void SearchSubViews()
		{
			// Replaces any earlier list, so a second call picks up changes to the hierarchy.
			subViewsList = new List<FsUIView>();
			
			SearchBranchedSubviews (transform, subViewsList);
		}

		void SearchBranchedSubviews (Transform parent, List<FsUIView> subviews)
		{			
			// Walks down each branch until it finds the first FsUIView. For example, Panel > Group
			// (no view) > Button (view) adds Button to Panel's list. Each view found builds its
			// own list, so every view lists only its nearest view descendants.
			foreach (Transform child in parent) {
				FsUIView uiView = child.GetComponent<FsUIView> ();
				
				if (uiView != null) {
					// Table cells and everything under them are left out. Tab views are not added,
					// so a parent never shows or hides them, but they still collect their own sub
					// views.
					if (uiView is FsUITableViewCell) {
						//do nothing, filter out table cells
					} else if (uiView is FsUITabView) {
						uiView.SearchSubViews ();
					} else {
						subviews.Add (uiView);
						uiView.SearchSubViews ();
					}
				} else {
					SearchBranchedSubviews (child, subviews);
				}
			}
		}

		public void MoveToContainerView(FsUIContainerView containerView)
		{
			transform.SetParent (containerView.transform, false);
			(transform as RectTransform).FillParent ();

			//reset scroll views to top
			var scrollRec = GetComponent<ScrollRect>();
			// A moved view with a ScrollRect is scrolled back to the top.
			if(scrollRec != null)
				scrollRec.ScrollToTop();
		}

		public bool IsViewActive()
		{
			return isActiveView;
		}

		public void Activate()
		{
			// Only sets the flag; the view is not shown until its parent shows again.
			isActiveView = true;
		}

		public void Deactivate()
		{
			// Hides the view before clearing the flag, so the view is not left visible once later
			// parent Shows stop including it.
			if (isActiveView) {
				Hide ();
				isActiveView = false;
			}
		}

		public T AddEventHandler<T>() where T : FsUIIEventHandler {
			// Adds the handler component to this GameObject when it is missing and records it in
			// uiEventHandlers.
			T eventHandler = gameObject.AddComponentIfMissing<T> ();
			uiEventHandlers.Add (eventHandler);
			return eventHandler;
		}
	}
}
