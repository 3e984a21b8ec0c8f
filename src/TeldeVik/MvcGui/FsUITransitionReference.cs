/*
 * Returns every transition component on a referenced GameObject, or null when no reference is set.
 */
using UnityEngine;

namespace TeldeVik.MvcGui
{
	public class FsUITransitionReference : MonoBehaviour
	{
		public GameObject transitionReference;

		public FsUITransitionComponent[] GetTweeners()
		{
			if (transitionReference != null)
			{
				return transitionReference.GetComponents<FsUITransitionComponent>();
			}

			return null;
		}
	}
}
