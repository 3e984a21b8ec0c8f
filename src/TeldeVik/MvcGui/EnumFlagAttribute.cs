using UnityEngine;

namespace TeldeVik.MvcGui
{
	/// <summary>
	/// Marks an enum field whose values are flags, so the inspector can show them as a mask.
	/// </summary>
	public class EnumFlagAttribute : PropertyAttribute
	{
	}
}
