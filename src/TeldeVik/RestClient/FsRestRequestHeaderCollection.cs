/*
 * Stores default HTTP headers as key/value pairs and copies all of them onto a UnityWebRequest.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace TeldeVik.RestClient
{
	public class FsRestRequestHeaderCollection
	{
		Dictionary<string, string> keyValueDict;
		public FsRestRequestHeaderCollection()
		{
			keyValueDict = new Dictionary<string, string>();
		}

		public string Authorization
		{
			get
			{
				return GetValue("Authorization");
			}
			set
			{
				AddValue("Authorization", value);
			}
		}
		/// <summary>
		/// When the key is missing, TryGetValue sets the out value to null, so this returns null
		/// rather than the empty string it starts with.
		/// </summary>
		string GetValue(string key)
		{
			string returnValue = "";
			if(keyValueDict.TryGetValue(key, out returnValue))
			{
				return returnValue;
			}
			return returnValue;
		}
		public void AddValue(string key, string value)
		{
			keyValueDict[key] = value;
		}
		/// <summary>
		/// Every stored header is set on the request, in the dictionary's enumeration order.
		/// </summary>
		public void AddHeadersToRequest(UnityWebRequest unityWebRequest)
		{
			foreach(KeyValuePair<string, string> kvp in keyValueDict)
			{
				unityWebRequest.SetRequestHeader(kvp.Key, kvp.Value);
			}
		}
	}
}
