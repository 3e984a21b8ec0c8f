/*
 * Turns a hex colour string into a Unity Color, with alpha passed in separately.
 */
using System.Globalization;
using UnityEngine;

namespace TeldeVik.Helpers
{
	public static class UIHelper
	{
		/// <summary>
		/// "#26C33B" with alpha 1 gives the colour (0.15, 0.76, 0.23, 1).
		/// </summary>
		public static Color GetColor(string hex, float alpha)
		{
			hex = hex.TrimStart('#');
			// Each digit pair, 00 to FF, is scaled to 0..1; digits after the sixth are ignored,
			// and fewer than six throw.
			float r = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber) / 255f;
			float g = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber) / 255f;
			float b = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber) / 255f;
			return new Color(r, g, b, alpha);
		}
	}
}
