/*
 * Captures the outcome of a UnityWebRequest as plain values that stay readable after the request
 * is disposed, and FsRestResponse<TData> adds a typed Data payload. Error flags, the error text,
 * the body text and any parsed ErrorData are copied in the constructor.
 */
using System;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace TeldeVik.RestClient
{
    /// <summary>
    /// Copies everything except Data from an existing response; Data is assigned separately through
    /// SetData.
    /// </summary>
    public class FsRestResponse<TData> : FsRestResponse
    {
        public TData Data { get; private set; }

        public FsRestResponse(FsRestResponse response)
        {
            this.Content = response.Content;
            this.IsHttpError = response.IsHttpError;
            this.IsNetworkError = response.IsNetworkError;
            this.ErrorMessage = response.ErrorMessage;
            ErrorData = response.ErrorData;
        }

        public void SetData(TData data)
        {
            Data = data;
        }
    }

    public class FsRestResponse
    {
        public string Content { get; protected set; }
        public bool IsHttpError { get; protected set; }
        public bool IsNetworkError { get; protected set; }
        public string ErrorMessage { get; protected set; }
        public ErrorData ErrorData { get; protected set; }

        public FsRestResponse()
        {
        }

        /// <summary>
        /// Body text is read only from non-file handlers, and ErrorData is parsed only when the
        /// request failed and has a body.
        /// </summary>
        public FsRestResponse(UnityWebRequest unityWebRequest)
        {
            IsHttpError = unityWebRequest.isHttpError;
            IsNetworkError = unityWebRequest.isNetworkError;
            ErrorMessage = unityWebRequest.error;
            if (unityWebRequest.downloadHandler != null)
            {
                if (!(unityWebRequest.downloadHandler is DownloadHandlerFile))
                {
                    Content = unityWebRequest.downloadHandler.text;
                }
                
                // If the error body is not valid ErrorData JSON, the exception is swallowed and
                // ErrorData stays null.
                if (IsError() && HasContent())
                {
                    try
                    {
                        // Attemt to parse errordata if it is proper error json
                        ErrorData = JsonConvert.DeserializeObject<ErrorData>(Content);
                    }
                    catch(Exception)
                    {
                        //Do nothing, content isnot proper ErrorData
                    }
                }
            }
        }

        public bool HasContent()
        {
            return !string.IsNullOrEmpty(Content);
        }

        /// <summary>
        /// Network failures and HTTP error statuses both count. IsSuccess is its exact negation.
        /// </summary>
        public bool IsError()
        {
            return IsHttpError || IsNetworkError;
        }
        public bool IsSuccess()
        {
            return !IsError();
        }
    }
}
