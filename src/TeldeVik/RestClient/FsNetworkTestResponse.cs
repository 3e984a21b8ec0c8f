/*
 * Result of a connectivity check: a connected flag and error text.
 */
namespace TeldeVik.RestClient 
{
	public class FsNetworkTestResponse
	{
		public bool IsConnected { set; get; }
		public string ErrorMessage { set; get; }
	}
}
