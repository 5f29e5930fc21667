// Stand-in for the UniWebView web view plug-in, not the real thing: nothing is loaded or drawn; Start only judges the address.
using System;
using UnityEngine;

public class UniWebViewEdgeInsets { public int top; }

public class UniWebView : MonoBehaviour {
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

    public string url;
    public UniWebViewEdgeInsets insets = new UniWebViewEdgeInsets();
    public bool loadOnStart;
    public bool immersiveMode = true;
    public bool Shown { get; private set; }

    public event LoadCompleteDelegate OnLoadComplete;
#pragma warning disable CS0067 // no close button here raises it
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;
#pragma warning restore CS0067

    void Start() {
        if (!loadOnStart) return;
        bool ok = Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        OnLoadComplete?.Invoke(this, ok, ok ? null : "Not an absolute http or https address: " + url);
    }

    public void Show() { Shown = true; }
    /// <summary>
    /// The argument is ignored here, while the real plug-in shows or hides its toolbar.
    /// </summary>
    public void ShowToolBar(bool show) { }
}
