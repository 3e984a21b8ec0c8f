using UnityEngine;
using UnityEngine.UI;

namespace TeldeVik.MvcGui
{
	/// <summary>
	/// Pages a horizontal scroll rect one page at a time. A table view initializes it with its cells;
	/// otherwise each child of the content is a page.
	/// </summary>
	[RequireComponent(typeof(ScrollRect))]
	public class FsUIScrollRectPager : MonoBehaviour
	{
		private ScrollRect scrollRect;
		private int amountOfPages;
		private bool initialized;

		public int CurrentPage { get; private set; }

		private void Start()
		{
			if (!initialized && ScrollRect.content != null)
			{
				Initialize(ScrollRect.content.childCount, ScrollRect.content.rect.width);
			}
		}

		private ScrollRect ScrollRect
		{
			get
			{
				if (scrollRect == null)
				{
					scrollRect = GetComponent<ScrollRect>();
				}
				return scrollRect;
			}
		}

		public void Initialize(int amountOfPages, float contentWidth)
		{
			initialized = true;
			this.amountOfPages = amountOfPages;
			if (ScrollRect.content != null)
			{
				ScrollRect.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, contentWidth);
			}
			GoToPage(0);
		}

		public void NextPage()
		{
			GoToPage(CurrentPage + 1);
		}

		public void PreviousPage()
		{
			GoToPage(CurrentPage - 1);
		}

		public void GoToPage(int page)
		{
			CurrentPage = Mathf.Max(0, page < amountOfPages ? page : amountOfPages - 1);
			ScrollRect.horizontalNormalizedPosition = amountOfPages > 1 ? (float)CurrentPage / (amountOfPages - 1) : 0f;
		}
	}
}
