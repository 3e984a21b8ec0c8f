/*
 * Event data for download progress, giving a 0 to 1 fraction as a percentage.
 */
using System;

namespace TeldeVik.RestClient 
{
	public class DownloadProgressEventArgs : EventArgs
	{
		public float Percentage{ get; private set; }
		public DownloadProgressEventArgs(float percentage)
		{
			// Stored as a percentage; for example 0.25 becomes 25.
			Percentage = percentage * 100;
		}
	}
}
