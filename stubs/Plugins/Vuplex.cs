// Stand-in for the Vuplex web view (a browser: plain): a CanvasWebViewPrefab whose WebView records
// the page it loads and the scripts it runs. There is no JS engine: ExecuteJavaScript answers its
// callback with an empty result, posted to the loop's thread.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public interface IWebView
    {
        string Url { get; }
        List<string> ExecutedScripts { get; }   // stand-in only: every script run, in order
        void LoadUrl(string url);
        void ExecuteJavaScript(string script, Action<string> resultCallback);
    }

    class StandInWebView : IWebView
    {
        public string Url { get; private set; }
        public List<string> ExecutedScripts { get; } = new List<string>();
        public void LoadUrl(string url) { Url = url; }
        public void ExecuteJavaScript(string script, Action<string> resultCallback)
        {
            ExecutedScripts.Add(script);
            Engine.ctx.Post(_ => resultCallback(""), null);
        }
    }

    public class CanvasWebViewPrefab : MonoBehaviour
    {
        readonly TaskCompletionSource<bool> ready = new TaskCompletionSource<bool>();

        // Null until initialised on the first frame (Start), as in Vuplex.
        public IWebView WebView { get; private set; }

        public Task WaitUntilInitialized() { return ready.Task; }

        void Start()
        {
            WebView = new StandInWebView();
            ready.TrySetResult(true);
        }
    }

    public static class StandaloneWebView
    {
        // No browser process runs here: completes at once.
        public static Task TerminateBrowserProcess() { return Task.CompletedTask; }
    }
}
