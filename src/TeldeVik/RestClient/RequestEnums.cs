/*
 * Enums for a request's HTTP method and where a parameter is placed.
 */
namespace TeldeVik.RestClient
{
	public enum WebRequestMethod
	{
		GET,
		POST,
		PUT,
		DELETE
	}

	public enum ParameterType
	{
		UrlSegment,
		QueryString,
		RequestBody
	}
}
