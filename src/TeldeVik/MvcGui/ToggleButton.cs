using UnityEngine.UI;

namespace TeldeVik.MvcGui
{
	/// <summary>
	/// A toggle used as a tab or menu button.
	/// </summary>
	public class ToggleButton : Toggle
	{
	}
}
