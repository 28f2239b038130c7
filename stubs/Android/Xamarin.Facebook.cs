// Stand-in for Xamarin.Facebook: the SDK needs no start-up, and a share dialog writes what it would share to the outbox.
namespace Xamarin.Facebook
{
    public interface ICallbackManager : Android.Runtime.IJavaObject
    {
    }

    public interface IFacebookCallback : Android.Runtime.IJavaObject
    {
    }

    public static class FacebookSdk
    {
        public static void SdkInitialize(Android.Content.Context applicationContext) { }
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManager();

        class CallbackManager : Java.Lang.Object, ICallbackManager
        {
        }
    }
}

namespace Xamarin.Facebook.Share.Model
{
    public class ShareHashtag : Java.Lang.Object
    {
        public string Hashtag { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly ShareHashtag built = new ShareHashtag();

            public Builder SetHashtag(string hashtag) { built.Hashtag = hashtag; return this; }
            public ShareHashtag Build() => built;
        }
    }

    public class ShareLinkContent : Java.Lang.Object
    {
        public Android.Net.Uri ContentUrl { get; private set; }
        public string Quote { get; private set; }
        public ShareHashtag ShareHashtag { get; private set; }

        public override string ToString() => $"{ContentUrl} {Quote} {ShareHashtag?.Hashtag}".Trim();

        public class Builder : Java.Lang.Object
        {
            readonly ShareLinkContent built = new ShareLinkContent();

            public Builder SetContentUrl(Android.Net.Uri contentUrl) { built.ContentUrl = contentUrl; return this; }
            public Builder SetQuote(string quote) { built.Quote = quote; return this; }
            public Builder SetShareHashtag(ShareHashtag shareHashtag) { built.ShareHashtag = shareHashtag; return this; }
            public ShareLinkContent Build() => built;
        }
    }
}

namespace Xamarin.Facebook.Share.Widget
{
    public class ShareDialog : Java.Lang.Object
    {
        public ShareDialog(Android.App.Activity activity) { }

        /// <summary>
        /// The callback is ignored here, so it is never called; the Facebook SDK reports the
        /// outcome of a share to the callback registered through the callback manager.
        /// </summary>
        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback) { }

        /// <summary>
        /// Writes the content's text to the outbox and returns at once, where the SDK opens its
        /// share screen for the user.
        /// </summary>
        public void Show(Java.Lang.Object content) => StandIn.Outbox.Send("facebook", content.ToString());
    }
}
