/*
 * Holds an error code string and a readable message from a failed request.
 */
namespace TeldeVik.RestClient 
{
	public class ErrorData
	{
	    public string Error { get; set; }
        public string Message { get; set; }
	}
}
