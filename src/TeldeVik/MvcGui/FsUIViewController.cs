using System;
using System.Collections.Generic;
using System.Reflection;
using TeldeVik.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace TeldeVik.MvcGui
{
	public class FsUIViewController : MonoBehaviour
	{
		// if false the subviews are not loaded automatically so no mainPanel.SearchSubViews is called
		protected bool loadSubviews = true;
		
		private bool initialized;
		
		public event EventHandler<FsViewControllerEventArgs> OnShow;
		public event EventHandler<FsViewControllerEventArgs> OnHide;

		[Header("viewcontroller settings")]
		public FsUIView mainPanel;
		public bool showAtStart;
		public bool autoFindWidgets;
		public bool isClosable;
		public Button btnClose;
		public Text lblWindowTitle;
		public bool setFirstSelectable;
		public Selectable firstSelectable;

		public string Id { get; set; }
		public bool Visible { get; protected set; }
		public bool InTransition { get; protected set; }

		private FsUIViewTransitionController CurrentTransition { get; set; }

		public FsUINavigationController NavigationController { get; set; }

		private FsUIView mask;
		private bool isModal;
		private Transform originalViewParent;

		public FsUIViewTransitionController presentTransition;
		public FsUIViewTransitionController modalTransition;

		#region monobehaviour
		protected virtual void Awake()
		{
			Initialize();
		}

		public void Initialize()
		{
			if (initialized)
			{
				return;
			}

			RegisterViewController();
			CheckMandatoryComponents();
			
			if (mainPanel != null)
			{
				originalViewParent = mainPanel.transform.parent;
			}

			LoadViewController();

			initialized = true;
		}

		public void LoadViewController()
		{
			if (mainPanel != null)
			{
				if (loadSubviews)
				{
					mainPanel.SearchSubViews();
				}
			}

			Visible = false;
			// hidden without transition at start
			HideForcedMainView();

			if (autoFindWidgets && mainPanel != null)
			{
				AutoFindWidgets(mainPanel);
			}

			if (isClosable)
			{
				SetClosable();
			}

			ViewDidLoad();
		}

		protected virtual void Start()
		{
			if (showAtStart)
			{
				Show();
			}
		}

		protected virtual void OnDestroy()
		{
			UnregisterViewController();
		}
		#endregion

		#region Viewcontroller functionality
		protected void RegisterViewController()
		{
			if (string.IsNullOrEmpty(Id))
			{
				// if no id present for the viewcontroller it will be set the gameobject name	
				Id = name;
			}

			FsUIViewManager.Instance.Register(Id, this);
		}

		protected void UnregisterViewController()
		{
			FsUIViewManager.Instance.UnRegister(Id, this);
		}
		#endregion

		/// <summary>
		/// check mandatory components necessary for a viewcontroller to function.
		/// </summary>
		private void CheckMandatoryComponents()
		{
			// no checks are performed yet
		}
		
		#region viewcontroller events
		/// <summary>
		/// Show viewcontroller without transition
		/// </summary>
		public virtual void Show()
		{
			if (Visible)
			{
				return;
			}

			if (mainPanel != null)
			{
				FsUIViewTransitionController transitionController = new FsUIViewTransitionController(mainPanel, false);
				if (!transitionController.HasTransitionInTweeners())
				{
					transitionController.InsertTransitionInTweeners(mainPanel, FsUIViewManager.Instance.GetDefaultTransitions());
				}

				Show(transitionController);
			}
			else
			{
				Show(null);
			}
		}

		/// <summary>
		/// Show viewcontroller with transition
		/// </summary>
		/// <param name="transition"></param>
		public virtual void Show(FsUIViewTransitionController transition)
		{
			if (Visible)
			{
				return;
			}

			FsUIViewManager.Instance.PrintDebug($"Show: {gameObject.name}", gameObject);

			ViewWillAppear();
			Visible = true;
			ShowMainView(transition, ShowComplete);
		}
		
		private void ShowComplete()
		{
			InTransition = false;
			ViewDidAppear();
			
			OnShow?.Invoke(this, new FsViewControllerEventArgs(this));
		}

		public void ShowModal()
		{
			if (Visible)
			{
				return;
			}
			Show();
			SetModal();
		}

		/// <summary>
		/// Hide viewcontroller without transition
		/// ViewWillDisappear
		/// hide only mainpanel
		/// remove from canvas if deleteOnHide is enabled
		/// ViewDidDisappear
		/// </summary>
		public virtual void Hide()
		{
			if (!Visible)
			{
				return;
			}

			if (mainPanel != null)
			{
				FsUIViewTransitionController transitionController = new FsUIViewTransitionController(mainPanel, true);
				if (!transitionController.HasTransitionOutTweeners())
				{
					transitionController.InsertTransitionOutTweeners(mainPanel, FsUIViewManager.Instance.GetDefaultTransitions());
				}

				Hide(transitionController);
			}
			else
			{
				Hide(null);
			}
		}

		private void CancelCurrentTransition()
		{
			if (InTransition)
			{
				CurrentTransition.Cancel();
				InTransition = false;
			}
		}

		/// <summary>
		/// Hide viewcontroller with transition
		/// ViewWillDisappear
		/// hide only mainpanel
		/// remove from canvas if deleteOnHide is enabled
		/// ViewDidDisappear
		/// </summary>
		public virtual void Hide(FsUIViewTransitionController transition)
		{
			if (!Visible)
			{
				return;
			}

			ViewWillDisappear();
			Visible = false;
			
			HideMainView(transition, HideComplete);
		}
		
		private void HideComplete()
		{
			if (isModal)
			{
				isModal = false;
				HideMask();
				mainPanel.transform.SetParent(originalViewParent, false);
			}
			
			ViewDidDisappear();
			
			OnHide?.Invoke(this, new FsViewControllerEventArgs(this));
		}
		#endregion

		#region show/hide main view
		protected void ShowMainView()
		{
			ShowMainView(null, null);
		}
		protected void ShowMainView(FsUIViewTransitionController transition, Action onCompleteCallback)
		{
			if (mainPanel == null)
			{
				onCompleteCallback?.Invoke();
				return;
			}

			mainPanel.Show(transition, onCompleteCallback);
		}

		protected void HideMainView()
		{
			HideMainView(null, null);
		}

		protected void HideForcedMainView()
		{
			if (mainPanel == null)
			{
				return;
			}
				
			mainPanel.HideForced();
		}

		protected void HideMainView(FsUIViewTransitionController transition, Action onCompleteCallback)
		{
			if (mainPanel == null)
			{
				onCompleteCallback?.Invoke();
				return;
			}

			mainPanel.Hide(transition, onCompleteCallback);
		}
		#endregion

		#region subviews
		protected void HideView(FsUIView fsView)
		{
			HideView(fsView, true);
		}
		
		protected void HideView(FsUIView fsView, bool animated)
		{
			if (fsView == null)
			{
				return;
			}
			
			fsView.Hide();
		}
		#endregion

		#region basic ui ViewController functionality
		protected virtual void DestroyViewController()
		{
			Destroy(mainPanel.gameObject);
			Destroy(gameObject);
		}

		protected void CreateNavigationController()
		{
			if (NavigationController == null)
			{
				FsUINavigationController navigationController = FsUIViewManager.Instance.CreateNavigationController();
				navigationController.Initialize(this);
				NavigationController = navigationController;
			}
		}

		protected void SetClosable()
		{
			if (btnClose == null)
			{
				return;
			}
			
			btnClose.onClick.RemoveAllListeners();
			btnClose.onClick.AddListener(HandleCloseButtonClick);
		}

		protected virtual void HandleCloseButtonClick()
		{
			if (NavigationController != null)
			{
				NavigationController.PopViewController();
			}
			else
			{
				Hide();
			}
		}

		/// <summary>
		/// setst the title in the text element its attached to the viewcontroller
		/// </summary>
		/// <param name="title">text</param>
		public virtual void SetTitle(string title)
		{
			if (lblWindowTitle != null)
			{
				lblWindowTitle.text = title;
			}
		}

		/// <summary>
		/// makes the viewcontroller modal, adds a mask over the entire screen
		/// </summary>
		public void SetModal()
		{
			isModal = true;
			CreateMask();
			AddToCanvas(mainPanel);
			mainPanel.transform.SetAsLastSibling();
		}
		
		protected void CreateMask()
		{
			FsUIView maskPrefab = ResourceCache.Load<FsUIView>(FsUIViewManager.Instance.settings.fullscreenMask);
			mask = Instantiate(maskPrefab);
			AddToCanvas(mask);
			mask.Show();
		}

		protected void HideMask()
		{
			mask.Hide(DestroyMask);
		}
		
		protected void DestroyMask()
		{
			Debug.Log("destroymask");
			
			Destroy(mask.gameObject);
		}
		#endregion

		#region view events
		/// <summary>
		/// called after initialization the first time loaded
		/// </summary>
		protected virtual void ViewDidLoad()
		{
		}
		
		/// <summary>
		/// called before showing the main view but the views are still inactive
		/// </summary>
		protected virtual void ViewWillAppear()
		{
			FsUIViewManager.Instance.PrintDebug($"FsUIViewController ViewWillAppear: {gameObject.name}", gameObject);
		}

		/// <summary>
		/// called after the main view is active after the animations have played
		/// </summary>
		protected virtual void ViewDidAppear()
		{
			FsUIViewManager.Instance.PrintDebug($"FsUIViewController ViewDidAppear: {gameObject.name}", gameObject);
			CheckFirstSelectable();
		}
		
		/// <summary>
		/// called before the main view is to be deactivated
		/// </summary>
		protected virtual void ViewWillDisappear()
		{
			FsUIViewManager.Instance.PrintDebug($"FsUIViewController ViewWillDisappear: {gameObject.name}", gameObject);
		}
		
		/// <summary>
		/// called after the main view is inactive after the animations are played
		/// </summary>
		protected virtual void ViewDidDisappear()
		{
			FsUIViewManager.Instance.PrintDebug($"FsUIViewController ViewDidDisappear: {gameObject.name}", gameObject);
		}
		#endregion view events

		protected void CheckFirstSelectable()
		{
			if (setFirstSelectable)
			{
				FsUIViewManager.Instance.SetSelected(firstSelectable, true);
			}
		}
		
		/// <summary>
		/// automatic searches for the view's items based on the field name 
		/// </summary>
		/// <param name="view"></param>
		protected void AutoFindWidgets(FsUIView view)
		{
			FieldInfo[] fields = GetWidgets().ToArray();
			for (int i = 0; i < fields.Length; i++)
			{
				// find subview
				Transform subviewTransform = view.transform.FindChildRecursive(fields[i].Name);
				if (subviewTransform != null)
				{
					fields[i].SetValue(this, subviewTransform.GetComponent(fields[i].FieldType));
				}      
			}
		}

		/// <summary>
		/// gets all the fields we want to search to autofind, ignore the other
		/// </summary>
		/// <returns>the fields</returns>
		protected List<FieldInfo> GetWidgets()
		{
			List<FieldInfo> widgets = new(); 
			
			FieldInfo[] fields = GetType().GetFields(BindingFlags.Public
			                                         |BindingFlags.Instance
			                                         |BindingFlags.FlattenHierarchy);

			for (int i = 0; i < fields.Length; i++)
			{
				if(typeof(Selectable).IsAssignableFrom(fields[i].FieldType)
				   || typeof(Text).IsAssignableFrom(fields[i].FieldType)
				   || typeof(RectTransform).IsAssignableFrom(fields[i].FieldType)
				   || typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(fields[i].FieldType)
				   || typeof(CanvasGroup).IsAssignableFrom(fields[i].FieldType)
				   || typeof(TMPro.TextMeshProUGUI).IsAssignableFrom(fields[i].FieldType))
				{
					widgets.Add(fields[i]);
				}
				
				if(typeof(FsUIView).IsAssignableFrom(fields[i].FieldType))
					widgets.Add(fields[i]);
			}

			return widgets;
		}
		
		#region helpers
		/// <summary>
		/// adds a viewcontroller canvas to the base canvas
		/// </summary>
		/// <param name="view"></param>
		protected void AddToCanvas(FsUIView view)
		{
			FsUIViewManager.Instance.AddToCanvas(view);
		}
		#endregion helpers
	}
}
