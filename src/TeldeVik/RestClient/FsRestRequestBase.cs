/*
 * Holds what one REST request needs before it is sent: method, URL and a name-keyed dictionary of
 * URL-segment, query-string and body parameters.
 */
using System.Collections.Generic;

namespace TeldeVik.RestClient
{
    public class FsRestRequestBase
    {
        public const string jsonContentType = "application/json";
        public WebRequestMethod RequestMethod { get; set; }
        public string Url { get; set; }

        public Dictionary<string, Parameter> ParameterDict { get; set; }
        List<FileParameter> FileList { get; set; }

        public FsRestResponse Response { get; set; }

        /// <summary>
        /// Protected, so requests are created through a derived type such as FsRestRequest.
        /// </summary>
        protected FsRestRequestBase(string url, WebRequestMethod method = WebRequestMethod.GET)
        {
            Url = url;
            RequestMethod = method;
        }

        /// <summary>
        /// The dictionary is created on first use; adding a second parameter with the same name
        /// replaces the first.
        /// </summary>
        public void AddParameter(string name, object value, ParameterType parameterType)
        {
            if (ParameterDict == null)
            {
                ParameterDict = new Dictionary<string, Parameter>();
            }
            Parameter parameter = new Parameter(name, value, parameterType);
            ParameterDict[name] = parameter;
        }

        public void AddQueryStringParameter(string name, string value)
        {
            AddParameter(name, value, ParameterType.QueryString);
        }
        public void AddUrlParameter(string name, string value)
        {
            AddParameter(name, value, ParameterType.UrlSegment);
        }

        /// <summary>
        /// The body is stored under the JSON content-type string as its key, which is how
        /// GetRequestBody finds it again; a null object is ignored.
        /// </summary>
        public void AddBody(object obj)
        {
            if (obj != null)
            {
                AddParameter(jsonContentType, obj, ParameterType.RequestBody);
            }
        }

        /// <summary>
        /// Returns null when no parameters exist or no entry uses the body key.
        /// </summary>
        public Parameter GetRequestBody()
        {
            if (ParameterDict != null)
            {
                foreach (KeyValuePair<string, Parameter> item in ParameterDict)
                {
                    if (item.Key == jsonContentType)
                    {
                        return item.Value;
                    }
                }
            }
            return null;
        }
    }
}
