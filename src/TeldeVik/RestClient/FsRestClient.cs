/*
 * Wraps UnityWebRequest in an async JSON REST client that resolves action paths against a base
 * URL, sends GET, POST, PUT and DELETE requests and returns FsRestResponse objects with optionally
 * deserialized data. Public calls build an FsRestRequest, and GetResponse turns it into a
 * UnityWebRequest through GetFullUri and GetUnityWebRequest, awaits it and wraps the result.
 * Default headers, including the Authorization header set by SetAccessToken, live in one shared
 * collection and are stamped onto every request built by GetUnityWebRequest. Failures are logged
 * and turned into null results rather than thrown, and most paths raise OnCallExecuted when they
 * finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TeldeVik.Helpers;
using Newtonsoft.Json;
using EllaBex.Auth;
using UnityEngine;
using UnityEngine.Networking;

namespace TeldeVik.RestClient
{
    public class FsRestClient<TRestClient> : SingletonObject<TRestClient> where TRestClient : class, new()
    {
        private string baseUrl = "http://mybasepath";
        /// <summary>
        /// Setting BaseUrl also rebuilds BaseUri, so the two never drift apart.
        /// </summary>
        public string BaseUrl
        {
            get => baseUrl;
            set
            {
                baseUrl = value;
                BaseUri = new Uri(baseUrl);
            }
        }
        private Uri BaseUri { get; set; }
        public bool Debuggable { get; set; }
        // Defines where oauth token must be requested. Should be overriden in descendant clients. Eg. "api/v1/login/password"
        public string OAuthTokenPath { get; set; }

        public event EventHandler OnCallExecuted;
        public event EventHandler<DownloadProgressEventArgs> OnFileDownloadProgress;

        /// <summary>
        /// Settings used only when reading: null JSON values are skipped and JSON properties with
        /// no matching member do not throw.
        /// </summary>
        protected JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        public static FsRestClient<T> CreateRestClient<T>(string baseUrl) where T : class, new()
        {
            FsRestClient<T> newClient = new FsRestClient<T>();
            newClient.Initialize(baseUrl);
            return newClient;
        }
        protected void Initialize(string baseUrl)
        {
            BaseUrl = baseUrl;
            if (!BaseUrl.EndsWith("/"))
            {
                BaseUrl += "/";
            }
            BaseUri = new Uri(BaseUrl);
        }

        /// <summary>
        /// Builds a ready-to-send UnityWebRequest from the request's method, resolved URL, optional
        /// JSON body and default headers.
        /// </summary>
        protected UnityWebRequest GetUnityWebRequest(FsRestRequestBase request)
        {
            string fullUri = GetFullUri(request);
            UnityWebRequest unityWebRequest = null;
            string bodyJsonString = "";
            // Only POST and PUT serialize a body; a body added to a GET or DELETE request is
            // ignored.
            if (request.RequestMethod == WebRequestMethod.POST || request.RequestMethod == WebRequestMethod.PUT)
            {
                Parameter requestbodyParameter = request.GetRequestBody();
                if (requestbodyParameter != null)
                {
                    bodyJsonString = Serialize(requestbodyParameter.Value);
                }
            }

            switch (request.RequestMethod)
            {
                case WebRequestMethod.GET:
                    unityWebRequest = UnityWebRequest.Get(fullUri);
                    break;

                case WebRequestMethod.POST:
                    // A POST or PUT whose body is missing or serializes to an empty string is
                    // rejected with ArgumentException before anything is sent.
                    if (!string.IsNullOrEmpty(bodyJsonString))
                    {
                        unityWebRequest = new UnityWebRequest(fullUri);
                        unityWebRequest.SetRequestHeader("Content-Type", FsRestRequestBase.jsonContentType);
                        unityWebRequest.method = "POST";
                        byte[] bodyRaw = Encoding.UTF8.GetBytes(bodyJsonString);
                        unityWebRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                        unityWebRequest.downloadHandler = new DownloadHandlerBuffer();
                    }
                    else
                    {
                        throw new ArgumentException("The request does not have a requestbody. A POST request must have a body.");
                    }
                    break;

                case WebRequestMethod.PUT:
                    if (!string.IsNullOrEmpty(bodyJsonString))
                    {
                        unityWebRequest = UnityWebRequest.Put(fullUri, bodyJsonString);
                        unityWebRequest.uploadHandler.contentType = "text";
                        unityWebRequest.SetRequestHeader("Content-Type", FsRestRequestBase.jsonContentType);
                    }
                    else
                    {
                        throw new ArgumentException("The request does not have a requestbody. A POST request must have a body.");
                    }
                    break;

                case WebRequestMethod.DELETE:
                    unityWebRequest = UnityWebRequest.Delete(fullUri);
                    // A buffer download handler is attached so the response body can still be read
                    // as text into FsRestResponse.Content.
                    unityWebRequest.downloadHandler = new DownloadHandlerBuffer();
                    break;
                default:
                    break;
            }
            unityWebRequest.SetRequestHeader("accept", "application/json");
            // Default headers are applied after the accept header, and subclasses can change this
            // step by overriding AddDefaultRequestHeaders.
            AddDefaultRequestHeaders(unityWebRequest);
            unityWebRequest.chunkedTransfer = false;
            return unityWebRequest;
        }

        /// <summary>
        /// Returns null when the request fails or deserialization throws; an empty body gives a
        /// response whose Data is null. OnCallExecuted is raised on both the success and the null
        /// path.
        /// </summary>
        public async Task<FsRestResponse<TContent>> Get<TContent>(string action) where TContent : class, new()
        {
            Uri actionUri = new Uri(BaseUri, action);
            try
            {
                FsRestResponse response = await Get(action);

                if (response != null)
                {
                    FsRestResponse<TContent> returnResponse = new FsRestResponse<TContent>(response);
                    TContent tContent = default;
                    if (!string.IsNullOrEmpty(response.Content))
                    {
                        Deserialize<TContent>(response.Content, out tContent);
                        returnResponse.SetData(tContent);
                    }
                    returnResponse.SetData(tContent);
                    SendCallExecutedEvent();

                    return returnResponse;
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("Get<> error: " + ex.Message);
            }
            SendCallExecutedEvent();
            return null;
        }

        /// <summary>
        /// On success it returns the response without raising OnCallExecuted itself; only the
        /// exception path raises it here.
        /// </summary>
        public async Task<FsRestResponse> Get(string action)
        {
            Uri actionUri = new Uri(BaseUri, action);
            try
            {
                FsRestRequest request = new FsRestRequest(actionUri.ToString(), WebRequestMethod.GET);
                var response = await GetResponse(request);
                return response;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("Get<> error: " + ex.Message);
            }
            SendCallExecutedEvent();
            return null;
        }

        /// <summary>
        /// True only when a response came back and it has neither an HTTP nor a network error.
        /// </summary>
        public async Task<bool> Send(string action, object obj, bool isNewItem = true)
        {
            FsRestResponse response = await GetResponseFromSend(action, obj, isNewItem);
            if (response != null && response.IsSuccess())
            {
                return true;
            }
            return false;
        }

        public async Task<FsRestResponse<TContent>> SendWithResponse<TContent>(string action, object obj, bool isNewItem = true) where TContent : class, new()
        {
            try
            {
                FsRestResponse response = await GetResponseFromSend(action, obj, isNewItem);
                if (response != null)
                {
                    FsRestResponse<TContent> returnResponse = new FsRestResponse<TContent>(response);

                    TContent tContent = default;
                    if (!string.IsNullOrEmpty(response.Content))
                    {
                        Deserialize<TContent>(response.Content, out tContent);
                        returnResponse.SetData(tContent);
                    }
                    returnResponse.SetData(tContent);
                    return returnResponse;
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// isNewItem picks the verb: true sends POST, false sends PUT. A null obj adds no body, so
        /// GetUnityWebRequest throws, the exception is logged and null is returned.
        /// </summary>
        public async Task<FsRestResponse> GetResponseFromSend(string action, object obj, bool isNewItem = true)
        {
            Uri actionUri = new Uri(BaseUri, action);
            FsRestResponse response = null;
            try
            {
                FsRestRequest request = new FsRestRequest(actionUri.ToString(), WebRequestMethod.GET);
                Serialize(obj);
                request.AddBody(obj);

                if (isNewItem)
                {
                    request.RequestMethod = WebRequestMethod.POST;
                }
                else
                {
                    request.RequestMethod = WebRequestMethod.PUT;
                }

                response = await GetResponse(request);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.Message);
            }
            // Raised whether the call succeeded or threw.
            SendCallExecutedEvent();
            return response;
        }

        /// <summary>
        /// The FsRestResponse is built before Dispose because its constructor reads the download
        /// handler's text.
        /// </summary>
        protected async Task<FsRestResponse> GetResponse(FsRestRequestBase request)
        {
            // Log URL being requested
            string fullUri = GetFullUri(request);
            if (Debuggable)
            {
                UnityEngine.Debug.Log("ExecuteRequest: " + fullUri);
            }
            UnityWebRequest unityWebRequest = GetUnityWebRequest(request);
            await unityWebRequest.SendWebRequest();
            FsRestResponse response = new FsRestResponse(unityWebRequest);
            if (Debuggable)
            {
                if (unityWebRequest.isNetworkError)
                {
                    UnityEngine.Debug.Log("UnityWebRequest error: " + unityWebRequest.error);
                }
                else
                {
                    UnityEngine.Debug.Log("UnityWebRequest success: " + unityWebRequest.downloadHandler.text);
                }
            }
            unityWebRequest.Dispose();
            return response;
        }

        /// <summary>
        /// Builds the final URL: UrlSegment parameters replace "{name}" placeholders and
        /// QueryString parameters are appended. For example, Url "items/{id}" with id=5 as a
        /// segment and page=2 as a query gives the base plus "items/5?page=2".
        /// </summary>
        private string GetFullUri(FsRestRequestBase request)
        {
            string queryString = "";
            string uri = request.Url;
            if (request.ParameterDict != null)
            {
                foreach (KeyValuePair<string, Parameter> parameterKvp in request.ParameterDict)
                {
                    Parameter parameter = parameterKvp.Value;
                    // Any parameter with a null Value throws, including body parameters that are
                    // not otherwise used here.
                    if(parameter.Value == null)
                    {
                        throw new ArgumentNullException("Value", "Parameter Value can not be null");
                    }
                    if (parameter.ParameterType == ParameterType.UrlSegment)
                    {
                        uri = uri.Replace("{" + parameter.Name + "}", parameter.Value.ToString());
                    }
                    else if (parameter.ParameterType == ParameterType.QueryString)
                    {
                        queryString += parameter.ToString() + "&";
                    }
                }

                if (!string.IsNullOrEmpty(queryString))
                {
                    queryString = queryString.TrimEnd('&');
                    queryString = "?" + queryString;
                }
            }

            // An absolute Url, such as the one the Get and Send methods pass, stays unchanged when
            // combined with BaseUri; only relative paths are resolved against it.
            Uri actionUri = new Uri(BaseUri, uri);
            var fullUrl = actionUri.AbsoluteUri + queryString;
            return fullUrl;
        }

        private string GetHttpMethodName(WebRequestMethod method)
        {
            switch (method)
            {
                case WebRequestMethod.GET:
                    return "GET";
                case WebRequestMethod.PUT:
                    return "PUT";
                case WebRequestMethod.POST:
                    return "POST";
                case WebRequestMethod.DELETE:
                    return "DELETE";
                default:
                    return "GET";
            }
        }

        /// <summary>
        /// Streams a GET response straight to localPath and reports progress through
        /// OnFileDownloadProgress while awaiting it.
        /// </summary>
        public async Task<FsRestResponse> DownloadFile(string action,  string localPath, CancellationToken token)
        {
            Uri actionUri = new Uri(BaseUri, action);
            try
            {
                UnityEngine.Debug.Log("DownloadFile start");
                FsRestRequest request = new FsRestRequest(actionUri.ToString(), WebRequestMethod.GET);

                UnityWebRequest unityWebRequest = GetUnityWebRequest(request);
                // The buffer handler created by GetUnityWebRequest is disposed and replaced with a
                // file handler, so the body goes to disk instead of memory.
                unityWebRequest.downloadHandler.Dispose();
                unityWebRequest.downloadHandler = new DownloadHandlerFile(localPath);

                UnityWebRequestAsyncOperation webRequestAsyncOperation = unityWebRequest.SendWebRequest();
                await FileDownloadProgressRoutine(webRequestAsyncOperation, token);

                UnityEngine.Debug.Log("DownloadFile done");

                UnityEngine.Debug.Log("DownloadFile write done");
                // With a file handler, FsRestResponse leaves Content unset.
                FsRestResponse response = new FsRestResponse(unityWebRequest);
                unityWebRequest.Dispose();
                return response;

            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("DownloadFile error: " + ex.Message);
            }
            SendCallExecutedEvent();
            return null;
        }

        /// <summary>
        /// Raises one progress event per frame until the operation completes or the token is
        /// cancelled; on cancellation it aborts the underlying request.
        /// </summary>
        public IEnumerator FileDownloadProgressRoutine(UnityWebRequestAsyncOperation webRequestAsyncOperation, CancellationToken token )
        {
            while (!webRequestAsyncOperation.isDone && !token.IsCancellationRequested )
            {
                OnFileDownloadProgress?.Invoke(this, new DownloadProgressEventArgs(webRequestAsyncOperation.progress));
                yield return null;
            }

            if (token.IsCancellationRequested)
            {
                webRequestAsyncOperation.webRequest.Abort();
                UnityEngine.Debug.Log("Download cancelled");
            }
            UnityEngine.Debug.Log("FileDownloadProgressRoutine Done");
        }

        private void SendCallExecutedEvent()
        {
            OnCallExecuted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shared by every request this client builds, so headers added here persist across calls.
        /// </summary>
        private FsRestRequestHeaderCollection DefaultRequestHeaders = new FsRestRequestHeaderCollection();

        protected virtual void AddDefaultRequestHeaders(UnityWebRequest unityWebRequest)
        {
            DefaultRequestHeaders.AddHeadersToRequest(unityWebRequest);
        }
        
        /// <summary>
        /// Adding an existing key replaces its earlier value.
        /// </summary>
        public void AddDefaultRequestHeader(string key, string value)
        {
            DefaultRequestHeaders.AddValue(key, value);
        }

        protected string CreateAuthenticationHeader(string scheme, string parameter)
        {
            return $"{scheme} {parameter}";
        }

        /// <summary>
        /// Produces a header value such as "Bearer abc123" from scheme "Bearer" and parameter
        /// "abc123", replacing any previous Authorization value.
        /// </summary>
        public void AddAuthentication(string scheme, string parameter)
        {
            DefaultRequestHeaders.Authorization = CreateAuthenticationHeader(scheme, parameter);
        }

        public void SetAccessToken(string accessToken)
        {
            AddAuthentication("Bearer", accessToken);
        }

        /// <summary>
        /// POSTs to OAuthTokenPath, because isNewItem defaults to true. Returns null when there is
        /// no response or its body was empty. An error body may still deserialize into a result.
        /// </summary>
        public async Task<PasswordGrantResponse> Login(PasswordGrantRequest passwordGrantRequest)
        {
            var response = await SendWithResponse<PasswordGrantResponse>(OAuthTokenPath, passwordGrantRequest);
            return response?.Data;
        }

        public virtual void Deserialize<TContent>(string content, out TContent target)
        {
            target = JsonConvert.DeserializeObject<TContent>(content, jsonSerializerSettings);
        }

        /// <summary>
        /// Uses Json.NET defaults rather than jsonSerializerSettings, so null properties are
        /// written into the body.
        /// </summary>
        public virtual string Serialize(object obj)
        {
            string serializedObj = JsonConvert.SerializeObject(obj);
            return serializedObj;
        }

        /// <summary>
        /// Checks device reachability first, so no request is made when the device reports no
        /// network. A null response or any HTTP or network error also counts as disconnected.
        /// </summary>
        public async Task<FsNetworkTestResponse> TestConnection(string testAction)
        {
            if(Application.internetReachability == NetworkReachability.NotReachable)
            {
                return new FsNetworkTestResponse() { IsConnected = false, ErrorMessage = "You are not connected to the internet" };
            }
            var response = await Get(testAction);
            if (response == null || response.IsError())
            {
                return new FsNetworkTestResponse() { IsConnected = false, ErrorMessage = "You are not connected to the internet" };
            }

            return new FsNetworkTestResponse() { IsConnected = true };
        }
    }
}
