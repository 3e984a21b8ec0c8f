using System;
using System.Collections.Generic;
using TeldeVik.Helpers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace TeldeVik.MvcGui
{
	public class FsUIViewManager : SingletonGameObject<FsUIViewManager>
	{
		public EventSystem eventSystem;
		public Canvas canvas;
		public const string test = "test";
		
		/// <summary>
		/// ui settings containing prefab paths, animation settings, etc
		/// </summary>
		public FsUISettings settings;

		/// viewcontrollers for the uiscreen
		private Dictionary<string, List<FsUIViewController>> viewControllers = new();

		#region monobehaviour
		protected override void Awake()
		{
			base.Awake();
			
			if (canvas == null)
			{
				// if there is no canvas set, we just find whichever there is in the scene
				canvas = GameObject.FindObjectOfType<Canvas>();
			}

			if (settings == null)
			{
				settings = new FsUISettings();
			}
		}
		#region viewcontroller

		// the amount of viewcontrollers with this id in the scene so we can check if the popup did close (was removed from the scene)
		public void Register(string id, FsUIViewController vc)
		{
			PrintDebug($"Register id {id} vc name {vc.name}");
			// if not exists create a new list for this id
			if (!viewControllers.ContainsKey(id))
			{
				viewControllers.Add(id, new List<FsUIViewController>());
			}

			// check if this gameobject is already registered
			// this will happen when the viewcontroller is cloned
			if (viewControllers[id].Contains(vc))
			{
				Debug.LogError($"The viewcontroller with id '{id}' is already registered, this should not be possible", vc.transform);
				return;
			}

			// add viewcontroller to the dictionary
			viewControllers[id].Add(vc);
		}

		public void UnRegister(string id, FsUIViewController vc)
		{
			PrintDebug($"UnRegister id {id} vc name {vc.name}");
			// check if id is registered
			if (!viewControllers.ContainsKey(id))
			{
				Debug.LogError($"The viewcontroller id '{id}' is not registered", vc.transform);
				return;
			}
			
			// check if this gameobject is registered
			// this can happen when the viewcontroller is cloned and gets destroyed but was not in the register
			if (!viewControllers[id].Contains(vc))
			{
				Debug.LogError($"The viewcontroller with id '{id}' is not registered", vc.transform);
				return;
			}

			// remove the viewcontroller from the register
			viewControllers[id].Remove(vc);
		}
		
		public FsUIViewController GetViewController(string viewControllerId)
		{
			if (!viewControllers.ContainsKey(viewControllerId))
			{
				Debug.LogError($"The viewcontroller id '{viewControllerId}' does not exist", transform);
				return null;
			}
			if(viewControllers[viewControllerId].Count <= 0)
			{
				Debug.LogError($"There are no viewcontrollers with id '{viewControllerId}'", transform);
				return null;
			}

			return viewControllers[viewControllerId][0];
		}
		
		public FsUIViewController GetNewViewController(string viewControllerId)
		{
			if (!viewControllers.ContainsKey(viewControllerId))
			{
				Debug.LogError($"The viewcontroller id '{viewControllerId}' does not exist", transform);
				return null;
			}

			FsUIViewController vc = FindInactiveViewController(viewControllerId);
			// if we can't find an inactive viewcontroller we clone a new one
			if (vc == null)
			{
				vc = CloneViewController(viewControllerId);
			}

			return vc;
		}

		/// <summary>
		/// find an inactive viewcontroller
		/// </summary>
		/// <param name="viewControllerId">an existing viewcontroller id</param>
		/// <returns>returns a inactive viewcontroller or null when it cannot be found</returns>
		private FsUIViewController FindInactiveViewController(string viewControllerId)
		{
			for (int i = 0; i < viewControllers[viewControllerId].Count; i++)
			{
				if (!viewControllers[viewControllerId][i].Visible)
				{
					return viewControllers[viewControllerId][i];
				}
			}

			return null;
		}
		
		/// <summary>
		/// clone uimanagerview and creates a new uiview inside it
		/// </summary>
		/// <param name="viewControllerId">an existing viewcontroller id</param>
		/// <returns>a uiview inside a new cloned uimanagerview</returns>
		private FsUIViewController CloneViewController(string viewControllerId)
		{
			// find a viewcontroller with this id to use as an example
			FsUIViewController uiViewController = GetViewController(viewControllerId);
			if (uiViewController == null)
			{
				return null;
			}
			
			// turn off original so it can't be found
			uiViewController.gameObject.SetActive(false);
			
			// clone viewcontroller
			FsUIViewController cloneViewController = Instantiate(uiViewController);
			cloneViewController.Id = viewControllerId;

			// create new viewcontroller prefab
			FsUIView instanceUIPanel = Instantiate(uiViewController.mainPanel);
			AddToCanvas(instanceUIPanel);
			cloneViewController.mainPanel = instanceUIPanel;

			cloneViewController.gameObject.SetActive(true);
			uiViewController.gameObject.SetActive(true);

			return cloneViewController;
		}
		#endregion

		#region popup related
		/// <summary>
		/// open a popup from the defaul popup viewcontroller popup prefab
		/// </summary>
		/// <param name="modal">popup modal or not</param>
		/// <returns></returns>
		public FsUIPopupViewController OpenPopup(bool modal)
		{
			return OpenPopup(settings.popup, modal);
		}
		
		/// <summary>
		/// open a custom popup from the default popup viewcontroller
		/// this will create a clone of a viewcontroller instance
		/// then it creates a new multiple uiview instance
		/// at the end it adds it to the canvas
		/// </summary>
		/// <param name="popupViewName">uiview name</param>
		/// <param name="modal">popup modal or not</param>
		/// <returns></returns>
		public FsUIPopupViewController OpenPopup(string popupViewName, bool modal)
		{
			return OpenPopup(settings.popupViewController, popupViewName, modal);
		}

		public FsUIPopupViewController OpenPopup(string popupViewControllerName, string popupViewName, bool modal)
		{
			FsUIPopupViewController vc = Instantiate(Resources.Load<FsUIPopupViewController>(popupViewControllerName));
			vc.InstantiatePopup(popupViewName);
			if (modal)
			{
				vc.SetModal();
			}

			vc.SetTitle("popup title");
			vc.SetMessage("this is a message");

			return vc;
		}
		#endregion popup related

		#region prefabs
		/// <summary>
		/// Creates the auto size button.
		/// </summary>
		/// <returns>The auto size button.</returns>
		public Button CreateAutoSizeButton()
		{
			return CreateInstance<Button>(settings.autoSizeButton);
		}

		public Scrollbar CreateScrollbarVertical()
		{
			return CreateInstance<Scrollbar>(settings.scrollbarVertical);
		}
		
		/// <summary>
		/// Creates the navigation controller.
		/// </summary>
		/// <returns>The navigation controller.</returns>
		public FsUINavigationController CreateNavigationController()
		{
			GameObject gameObject = new GameObject("NavigationController");
			FsUINavigationController navigationController = gameObject.AddComponent<FsUINavigationController>();
			return navigationController;
		}

		/// <summary>
		/// create monobehaviour component instance
		/// </summary>
		/// <param name="prefabName"></param>
		/// <typeparam name="T"></typeparam>
		/// <returns>new instance of component</returns>
		public T CreateInstance<T>(string prefabName) where T : Component
		{
			return Instantiate(Resources.Load<T>(prefabName));
		}
		#endregion

		#region helpers
		/// <summary>
		/// adds a uimanager to the canvas
		/// </summary>
		/// <param name="view"></param>
		public void AddToCanvas(FsUIView view)
		{
			view.transform.SetParent(canvas.transform, false);
		}
		
		/// <summary>
		/// get the default transition animations used to show and hide
		/// </summary>
		/// <returns></returns>
		public FsUITransitionComponent[] GetDefaultTransitions()
		{
			return settings.GetDefaultTransitions();
		}

		public void PrintAllViewControllers()
		{
			Debug.Log("PrintAllViewControllers start");
			foreach (KeyValuePair<string, List<FsUIViewController>> viewControllerList in viewControllers)
			{
				Debug.Log($"viewcontroller id: {viewControllerList.Key}");
				foreach (FsUIViewController viewController in viewControllerList.Value)
				{
					Debug.Log($"viewcontroller name: {viewController.name}");
				}
			}
			Debug.Log("PrintAllViewControllers end");
		}

		/// <summary>
		/// only prints when debugmode is on
		/// </summary>
		/// <param name="text"></param>
		/// <param name="context"></param>
		public void PrintDebug(string text, UnityEngine.Object context = null)
		{
			if (settings.debugMode)
			{
				Debug.Log(text, context);
			}
		}
		
		/// <summary>
		/// only prints when debugmode is on
		/// </summary>
		/// <param name="text"></param>
		/// <param name="context"></param>
		public void PrintError(string text, UnityEngine.Object context = null)
		{
			if (settings.debugMode)
			{
				Debug.LogError(text, context);
			}
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Tab) && eventSystem != null)
			{
				// select next selectable 
				GameObject selectedobj = eventSystem.currentSelectedGameObject;
				if (selectedobj == null)
				{
					SetSelected(eventSystem.firstSelectedGameObject);
					return;
				}
				Selectable nextSelectable = selectedobj.GetComponent<Selectable>();
				
				SelectNextSelectable(nextSelectable);
			}
		}
		
		public void SelectNextSelectable(Selectable currentSelectable)
		{
			if (currentSelectable == null)
			{
				Debug.LogWarning("currentSelectable is null");
				return;
			}
			
			Selectable nextSelectable = currentSelectable.FindSelectableOnDown();
			if (nextSelectable == null && eventSystem.firstSelectedGameObject != null)
			{
				nextSelectable = eventSystem.firstSelectedGameObject.GetComponent<Selectable>();
			}
					
			if (nextSelectable != null)
			{
				currentSelectable.OnPointerExit(new PointerEventData(eventSystem));
				nextSelectable.OnPointerEnter(new PointerEventData(eventSystem));
				SetSelected(nextSelectable);
			}
			else
			{
				Debug.LogWarning("no next selectable found");
			}
		}

		public void SetSelected(Selectable selectable, bool setFirstSelected = false)
		{
			SetSelected(selectable.gameObject, setFirstSelected);
		}

		public void SetSelected(GameObject gameObjectToSelect, bool setFirstSelected = false)
		{
			if (gameObjectToSelect == null)
			{
				return;
			}

			if (setFirstSelected)
			{
				// remove selected so we re-set the first selected
				eventSystem.SetSelectedGameObject(null);
			}

			eventSystem.SetSelectedGameObject(gameObjectToSelect, new BaseEventData(eventSystem));

			if (setFirstSelected)
			{
				eventSystem.firstSelectedGameObject = gameObjectToSelect;
			}
		}
		#endregion
		#endregion
	}
}
