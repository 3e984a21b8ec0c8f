/*
 * Holds one text label that callers fill in through SetTestText.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeldeVik.MvcGui.Demo 
{
	public class DemoContainedViewController : FsUIViewController 
	{
		public Text lblTest;

		public void SetTestText(string text)
		{
			lblTest.text = text;
		}
	}
}
