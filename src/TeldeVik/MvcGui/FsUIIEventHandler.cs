using UnityEngine;

namespace TeldeVik.MvcGui
{
	/// <summary>
	/// Base of the event handler components that FsUIView.AddEventHandler adds to a view.
	/// </summary>
	public abstract class FsUIIEventHandler : MonoBehaviour
	{
	}
}
