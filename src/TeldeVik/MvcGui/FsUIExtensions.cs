/*
 * Small GameObject, Transform, RectTransform and ScrollRect helpers used across the library.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeldeVik.MvcGui
{
	public static class FsUIExtensions
	{
		/// <summary>
		/// Returns the existing component when there is one, so repeated calls never add a second.
		/// </summary>
		public static T AddComponentIfMissing<T>(this GameObject gameObject) where T : Component
		{
			T component = gameObject.GetComponent<T>();
			if (component == null)
			{
				component = gameObject.AddComponent<T>();
			}
			return component;
		}

		public static void RemoveComponent<T>(this GameObject gameObject) where T : Component
		{
			T component = gameObject.GetComponent<T>();
			if (component != null)
			{
				// Removed at once, unlike Destroy, so a following GetComponent finds nothing.
				Object.DestroyImmediate(component);
			}
		}

		public static void DestroyChildrenImmediate(this Transform transform)
		{
			foreach (Transform child in transform)
			{
				Object.DestroyImmediate(child.gameObject);
			}
		}

		/// <summary>
		/// Stretches the rect over its whole parent.
		/// </summary>
		public static void FillParent(this RectTransform rectTransform)
		{
			// Anchors at both corners with zero sizeDelta make the rect exactly cover its parent;
			// the zero anchoredPosition removes any offset.
			rectTransform.anchorMin = Vector2.zero;
			rectTransform.anchorMax = Vector2.one;
			rectTransform.sizeDelta = Vector2.zero;
			rectTransform.anchoredPosition = Vector2.zero;
		}

		public static void ScrollToTop(this ScrollRect scrollRect)
		{
			// In a vertical normalized position, 1 is the top and 0 the bottom.
			scrollRect.verticalNormalizedPosition = 1f;
		}
	}
}
