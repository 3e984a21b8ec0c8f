/*
 * Plays a named video from the streaming assets folder each time the view appears.
 */
using System;
using UnityEngine;

namespace TeldeVik.MvcGui.Demo 
{
	public class DemoVideoViewController : FsUIViewController 
	{
		public String videoName;
		public FsUIVideoView videoView;

		protected override void ViewDidAppear ()
		{
			base.ViewDidAppear ();
			videoView.PlayVideo (Application.streamingAssetsPath + "/" + videoName);
		}
	}
}
