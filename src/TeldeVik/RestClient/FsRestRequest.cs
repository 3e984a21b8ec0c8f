using UnityEngine;
using UnityEngine.Networking;

namespace TeldeVik.RestClient {
	/// <summary>
	///  ArchiTool Rest Request
	/// </summary>
	public class FsRestRequest : FsRestRequestBase {

		public FsRestRequest(string url, WebRequestMethod method = WebRequestMethod.GET) : base(url, method) {

		}
	}

	/// <summary>
	/// Typed rest request
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class FsRestRequest<T> : FsRestRequestBase {

		/// <summary>
		/// Omitting the method makes a GET request.
		/// </summary>
		public FsRestRequest(string url, WebRequestMethod method = WebRequestMethod.GET) : base(url, method) {

		}

		/// <summary>
		/// Response from request as represented by the generic type 
		/// </summary>
		public T ResponseData {
			// Holds default(T), null for reference types, until something assigns it; this class
			// never fills it.
			get; set;
		}
	}
}
