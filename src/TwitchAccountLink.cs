using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Links a Twitch account: opens Twitch's authorize page and catches the token on a localhost
/// redirect, validates it, puts its login in TwitchChatConnect.accountName and keeps it in Cloud
/// Save. The events are raised on the main thread.
/// </summary>
public class TwitchAccountLink : MonoBehaviour
{
    private const string REDIRECT_URI = "http://localhost:3917/";
    private const string SCOPES = "chat:read";
    private const string TOKEN_KEY = "twitchToken";
    // Twitch puts the token in the URL fragment, which the browser does not send; this page sends
    // it again as the query.
    private const string FORWARD_PAGE = "<html><body><script>if (location.hash) location.replace('/?' + location.hash.substring(1));</script></body></html>";
    private const string DONE_PAGE = "<html><body>You can close this window.</body></html>";

    public event Action OnTokenProcessed;
    public event Action OnTokenCanceled;
    public event Action<string> OnTokenError;

    private HttpListener listener;
    private string state;

    public bool IsLinking => listener != null;

    public void StartLinking()
    {
        StopHttpListener();
        try
        {
            state = Guid.NewGuid().ToString("N");
            listener = new HttpListener();
            listener.Prefixes.Add(REDIRECT_URI);
            listener.Start();
            Listen(listener);
            Application.OpenURL($"{NetworkTools.TwitchAuthUrl}/authorize?client_id={NetworkTools.CLIENT_ID}" +
                $"&redirect_uri={Uri.EscapeDataString(REDIRECT_URI)}&response_type=token" +
                $"&scope={Uri.EscapeDataString(SCOPES)}&state={state}");
        }
        catch (Exception e)
        {
            Fail(e);
        }
    }

    public void StopHttpListener()
    {
        listener?.Close();
        listener = null;
    }

    /// <summary>
    /// Loads the kept token and validates it; accountName is null when none is kept or it is
    /// refused.
    /// </summary>
    public async Task DownloadTwitchToken()
    {
        TwitchChatConnect.accountName = null;
        NetworkTools.TwitchToken = await NetworkTools.LoadCloudString(TOKEN_KEY);
        if (NetworkTools.TwitchToken == null) return;

        try
        {
            TwitchChatConnect.accountName = await ValidateToken(NetworkTools.TwitchToken);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[TwitchAccountLink] Kept token refused: " + e.Message);
        }
    }

    private void OnDestroy()
    {
        StopHttpListener();
    }

    /// <summary>
    /// Runs on the main thread, as it is started from there.
    /// </summary>
    private async void Listen(HttpListener own)
    {
        string token = null, error = null;
        try
        {
            while (token == null && error == null)
            {
                HttpListenerContext context = await own.GetContextAsync();
                var query = context.Request.QueryString;
                token = query["state"] == state ? query["access_token"] : null;
                error = query["error"];
                Respond(context, token == null && error == null ? FORWARD_PAGE : DONE_PAGE);
            }
            if (token != null)
            {
                string login = await ValidateToken(token);
                await NetworkTools.SaveCloudString(TOKEN_KEY, token);
                TwitchChatConnect.accountName = login;
                NetworkTools.TwitchToken = token;
            }
        }
        catch (Exception e)
        {
            // Closing the listener ends the wait with an exception: that is a stop, not a failure.
            if (listener == own) Fail(e);
            return;
        }

        StopHttpListener();
        if (token != null)
        {
            Debug.Log("[TwitchAccountLink] Linked @" + TwitchChatConnect.accountName);
            OnTokenProcessed?.Invoke();
        }
        else
        {
            Debug.Log("[TwitchAccountLink] Linking canceled: " + error);
            OnTokenCanceled?.Invoke();
        }
    }

    private void Fail(Exception e)
    {
        StopHttpListener();
        Debug.LogError("[TwitchAccountLink] " + e.Message);
        OnTokenError?.Invoke(e.Message);
    }

    private static void Respond(HttpListenerContext context, string html)
    {
        byte[] body = Encoding.UTF8.GetBytes(html);
        context.Response.ContentType = "text/html; charset=utf-8";
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    /// <summary>
    /// The token's login; throws when Twitch refuses the token.
    /// </summary>
    private static async Task<string> ValidateToken(string token)
    {
        UnityWebRequest request = UnityWebRequest.Get(NetworkTools.TwitchAuthUrl + "/validate");
        request.SetRequestHeader("Authorization", "OAuth " + token);
        return (string)(await NetworkTools.GetJson(request))["login"];
    }
}
