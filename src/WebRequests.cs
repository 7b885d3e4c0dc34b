using System;
using System.Text;
using UnityEngine.Networking;

/// <summary>
/// Callback-style JSON requests; the callbacks run on the main thread.
/// </summary>
public static class WebRequests
{
    /// <summary>
    /// POSTs json; setHeaders can add or override headers. onError gets the error text and the
    /// answer's body when there is one, onSuccess the body.
    /// </summary>
    public static void PostJson(string url, Action<UnityWebRequest> setHeaders, string json, Action<string> onError, Action<string> onSuccess)
    {
        UnityWebRequest request = new UnityWebRequest(url, "POST");
        request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        setHeaders(request);

        request.SendWebRequest().completed += _ =>
        {
            bool success = request.result == UnityWebRequest.Result.Success;
            string error = request.error;
            string body = request.downloadHandler.text;
            request.Dispose();

            if (success) onSuccess(body);
            else onError(string.IsNullOrEmpty(body) ? error : $"{error}: {body}");
        };
    }
}
