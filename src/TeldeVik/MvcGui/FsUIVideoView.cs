using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace TeldeVik.MvcGui
{
	/// <summary>
	/// A view that plays a video file with Unity's VideoPlayer.
	/// </summary>
	public class FsUIVideoView : FsUIView
	{
		public VideoPlayer videoPlayer;
		public RawImage videoImage;

		protected override void Awake()
		{
			base.Awake();
			if (videoPlayer == null)
			{
				videoPlayer = gameObject.AddComponentIfMissing<VideoPlayer>();
			}
		}

		public void PlayVideo(string url)
		{
			videoPlayer.url = url;
			videoPlayer.Play();
		}
	}
}
