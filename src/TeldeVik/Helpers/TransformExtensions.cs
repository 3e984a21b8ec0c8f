using UnityEngine;

namespace TeldeVik.Helpers
{
	public static class TransformExtensions
	{
		/// <summary>
		/// Destroys every child at the end of the frame.
		/// </summary>
		public static void DestroyChildren(this Transform transform)
		{
			foreach (Transform child in transform)
			{
				Object.Destroy(child.gameObject);
			}
		}

		/// <summary>
		/// Depth first search for a descendant with this name, active or not.
		/// </summary>
		public static Transform FindChildRecursive(this Transform transform, string childName)
		{
			foreach (Transform child in transform)
			{
				if (child.name == childName)
				{
					return child;
				}
				Transform found = child.FindChildRecursive(childName);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
