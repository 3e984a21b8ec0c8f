/*
 * Builds a scrollable list inside a ScrollRect from an FsUITableViewDataSource. CreateList asks
 * the data source for each cell, parents the cell under the content, registers it and sizes it. It
 * puts a separator after every cell except the last, then trims leftover cells and separators and
 * refreshes the layout. The first build also clears the content and sets up layout groups and a
 * ContentSizeFitter for the chosen direction. Later builds happen only when refreshOnAppear is
 * set. Cells and separators are reused through the data source's cell list and the separators
 * list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic; 
using System.Collections;


namespace TeldeVik.MvcGui
{
	[RequireComponent (typeof(ScrollRect))]
	public class FsUITableView : FsUIView
	{
		public enum UITableViewDirection
		{
			horizontal,
			vertical,
			grid
		}
	
		public UITableViewDirection direction = UITableViewDirection.vertical;
		public bool refreshOnAppear = true;

		/// <summary>
		/// if the view is as wide as the cell, use this to set the correct cell width.
		/// </summary>
		public float cellWidth = 100;

		public bool setCellWidth = false;

		public bool useSeparator = true;
		public GameObject separatorPrefab;

		public float cellSpacing = 0;


		/// <summary>
		/// Set after the first full build, so later builds skip clearing and layout setup.
		/// </summary>
		private bool initialized;

		/// <summary>
		/// Indexed by cell position: separator i follows cell i. It is reused between builds.
		/// </summary>
		protected List<GameObject> separators = new List<GameObject>();

		ContentSizeFitter contentSizeFitter;
		FsUITableViewDataSource dataSource;


		public FsUITableViewDataSource DataSource {
			get {
				return dataSource;
			}
			set {
				// Cells belonging to the old data source are cleared before the new one is stored.
				// This check also keeps ClearCells from being called while no source is set.
				if (dataSource != null)
					ClearCells();

				dataSource = value;			
			}
		}

		ScrollRect scrollRect;
		ScrollRect ScrollRect {
			get {
				// Looked up once and cached; the ScrollRect is required by the RequireComponent
				// attribute.
				if (scrollRect == null) 		
					scrollRect = 	GetComponent<ScrollRect>();
				
				if (scrollRect == null) 
					Debug.LogError("FsUITableView can only be added to a ScrollRect",this);
				
				return scrollRect;
			}		
		}
		RectTransform ContentTransform {
			get {				
				return ScrollRect.content;
			}
		}
		RectTransform ViewportTransform {
			get {				
				return ScrollRect.viewport;
			}
		}

		protected override void Awake ()
		{				
			base.Awake ();
		}

		public void CreateList()
		{			
			// Without a data source, nothing is built.
			if (DataSource == null) {				
				return;
			}
	
			if (!initialized || refreshOnAppear) {

				if(! initialized)
				{			
					ClearCells ();
					CheckLayoutComponents();
					LoadSeparator();
				}
				
				int amountOfCells = DataSource.GetAmountCells ();	
				// With n cells, n-1 separators are needed, and never fewer than zero. For example,
				// 4 cells take separators 0, 1 and 2.
				int amountOfSeparatorsNeeded =  Mathf.Max (amountOfCells - 1, 0);		

				//create new cells				
				for (int i = 0; i < amountOfCells; i++) {	
					GameObject cell = DataSource.GetCell (this, i);
					
					cell.transform.SetParent (ContentTransform, false);	
					
					// Registration ignores a cell already in the data source's list, so reused
					// cells are not added twice.
					DataSource.RegisterCell (cell);
					
					LayoutElement layoutElement = FsUIHelper.CheckLayoutElement (cell);	
	
					// The height override sets only minHeight, so the layout group can still make
					// the cell taller.
					if (DataSource.GetOverrideCellHeight (i))
						layoutElement.minHeight = DataSource.GetCellHeight (i);
					
					if(setCellWidth)
					{
						layoutElement.minWidth = cellWidth;
						layoutElement.preferredWidth = cellWidth;
					}
		
					//set separators
					if (useSeparator && separatorPrefab != null && i < amountOfSeparatorsNeeded) {
						GameObject separator = GetSeparator (i);
						separator.transform.SetParent (ContentTransform, false);	
					}					
				}
	
				// Removes cells and separators left over from a longer earlier list. For example,
				// going from 6 cells to 4 drops cells 5 and 4 and separators 4 and 3.
				DataSource.PurgeUnusedCells ();
				PurgeUnusedSeparators (amountOfSeparatorsNeeded);
				initialized = true;
				
				// RefreshLayout does all of its work before its single yield, so that work runs
				// during this StartCoroutine call.
				StartCoroutine (RefreshLayout ());
			}				
		}

		public void ClearCells ()
		{
			// Requires a data source; the DataSource setter only calls this when one is already
			// set.
			DataSource.ClearCells ();
			 
			ContentTransform.DestroyChildrenImmediate ();
			separators.Clear();
		}

		void CheckLayoutComponents ()
		{		
			//create or get needed layouts and content size fitter
			if (direction == UITableViewDirection.horizontal) {
				HorizontalLayoutGroup hlg = FsUIHelper.CheckHorizontalLayoutGroup (ContentTransform.gameObject);				
				hlg.childForceExpandWidth = false;				
				hlg.spacing = cellSpacing;
				contentSizeFitter = FsUIHelper.CheckContentSizeFitter (ContentTransform.gameObject);	
				contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			} else if (direction == UITableViewDirection.vertical) {
				VerticalLayoutGroup vlg = FsUIHelper.CheckVerticalLayoutGroup (ContentTransform.gameObject);
				vlg.childForceExpandHeight = false;
				vlg.spacing = cellSpacing;
				contentSizeFitter = FsUIHelper.CheckContentSizeFitter (ContentTransform.gameObject);
				contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			}	
			
			// Stretches the viewport to fill the ScrollRect.
			ViewportTransform.anchorMin = Vector3.zero;
			ViewportTransform.anchorMax = Vector3.one;		
		}

		IEnumerator RefreshLayout()
		{
			// Applying the fitter first gives the content its preferred size before the scroll
			// position is reset and the layout is rebuilt.
			if (contentSizeFitter != null) {
				contentSizeFitter.SetLayoutVertical ();
				contentSizeFitter.SetLayoutHorizontal ();
			}
			
			ResetScrollContent ();

			// Uses the scrollRect field directly; it has already been filled through
			// ContentTransform by ResetScrollContent.
			LayoutRebuilder.ForceRebuildLayoutImmediate (scrollRect.transform as RectTransform);			
			LayoutRebuilder.ForceRebuildLayoutImmediate (ContentTransform);

			//Adding compatibility for FsUIScrollRectPager
			FsUIScrollRectPager pager = GetComponent<FsUIScrollRectPager> ();
			if (pager != null) {
				if (!setCellWidth) {
					Debug.LogError("FsUITableView setCellWidth is mandatory when using FsUIScrollRectPager");
				}			
				int nrOfCells = DataSource.GetAmountCells ();
				// The pager's content width is cells times width plus the gaps between cells. For
				// example, 5 cells of 100 with spacing 10 gives 500 + 40 = 540.
				float totalCellSizes = nrOfCells * cellWidth;
				float totalSpacingSizes = (nrOfCells -1) * cellSpacing;
				float contentWidth = totalCellSizes + totalSpacingSizes;

				Debug.Log("contentWidth width  BEFORE " + contentWidth.ToString());

				pager.Initialize (DataSource.GetAmountCells (), contentWidth);
			}
						
			yield return null;
		}

		void ResetScrollContent ()
		{	
			// Setting y to 0 scrolls the list back to the top and keeps the horizontal position.
			ContentTransform.anchoredPosition = new Vector2(ContentTransform.anchoredPosition.x, 0f);
		
		}

		void LoadSeparator ()
		{
			if (!useSeparator)
				return;

			if (separatorPrefab == null)
				separatorPrefab = ResourceCache.Load<GameObject> (FsUIViewManager.Instance.settings.tableViewSeparator);
		}

		/// <summary>
		/// An index past the end of the list falls into the catch, which creates a separator and
		/// appends it. CreateList asks for indices in order from 0, so the appended separator lands
		/// at the requested index.
		/// </summary>
		protected GameObject GetSeparator (int index) {
			try{
				return separators[index];
			} catch {
				var sep = Instantiate(separatorPrefab);
				separators.Add(sep);
				return sep;
			}
		}

		public void PurgeUnusedSeparators (int amountNeeded) {
			if (separators.Count <= 0)
				return;

			if (separators.Count > amountNeeded) {
				// Removes separators from the end down to amountNeeded, which keeps the remaining
				// indices valid.
				for (int i = separators.Count - 1; i >= amountNeeded; i--) {
					Destroy(separators[i]);
					separators.RemoveAt(i);
				}
			}				
		}
	}
}
