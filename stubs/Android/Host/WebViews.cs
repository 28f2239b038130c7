// Stand-in for Android's web view under Xamarin.Forms, with no screen: a page's web views load their web
// addresses (http and https) through the phone's network (its proxy settings) and report Navigating and
// Navigated as the platform's renderer does. Any HTTP answer is a loaded page (as on Android, where an
// error status still shows a page), a network error a failed load, and a load overtaken by a newer source
// is dropped. Each load is printed on one line.
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace StandIn
{
    static class WebViews
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        static readonly ConditionalWeakTable<WebView, object> attached = new ConditionalWeakTable<WebView, object>();

        /// <summary>Starts the web views under this element (once each): they load their source now and on each change.</summary>
        public static void Attach(Element element)
        {
            if (element is WebView view && !attached.TryGetValue(view, out _))
            {
                attached.Add(view, null);
                view.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == WebView.SourceProperty.PropertyName)
                        Load(view);
                };
                Load(view);
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Attach(child);
        }

        static async void Load(WebView view)
        {
            if (!(view.Source is UrlWebViewSource source) || !Uri.TryCreate(source.Url, UriKind.Absolute, out var uri)
                || (uri.Scheme != "http" && uri.Scheme != "https"))
                return;
            var controller = (IWebViewController)view;
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, source.Url);
            controller.SendNavigating(navigating);
            if (navigating.Cancel)
                return;
            var result = WebNavigationResult.Success;
            string status;
            try
            {
                using (var response = await http.GetAsync(uri))
                    status = ((int)response.StatusCode).ToString();
            }
            catch (Exception e)
            {
                result = WebNavigationResult.Failure;
                status = e.Message;
            }
            Log.Print($"web: {source.Url} -> {status}");
            if (view.Source == source)
                controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, source.Url, result));
        }
    }
}
