// Stand-in for Xamarin.Forms' Android platform: Forms.Init and the application activity hand on to the headless host;
// the renderer bases have their shapes but are never created (there is no screen).
using System;
using System.ComponentModel;
using Android.Content;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Context activity, global::Android.OS.Bundle bundle) => StandIn.HeadlessPlatform.Init(activity);
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

// Imported by the app, no member used.
namespace Xamarin.Forms.Platform
{
    public static class Loader
    {
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : global::Android.App.Activity
    {
        Application application;

        protected void LoadApplication(Application application) => StandIn.HeadlessPlatform.LoadApplication(this, this.application = application);

        // The app sleeps when the activity is no longer seen, and resumes when it is seen again.
        protected override void OnStop() { base.OnStop(); application?.SendSleep(); }
        protected override void OnRestart() { base.OnRestart(); application?.SendResume(); }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color((int)(self.A * 255) << 24 | (int)(self.R * 255) << 16 | (int)(self.G * 255) << 8 | (int)(self.B * 255));
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement) { }
    }

    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context) { }

        /// <summary>
        /// Nothing in this stub sets it, so it stays null; Xamarin.Forms sets it when the renderer
        /// is given its element.
        /// </summary>
        public TElement Element { get; private set; }

        /// <summary>
        /// Never called in this stub, while Xamarin.Forms calls it each time the renderer's element
        /// is set or replaced; the property hook below is likewise never called.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(Context context) : base(context) { }

        /// <summary>
        /// Always null here, as nothing creates a native control; Xamarin.Forms fills it when the
        /// renderer calls SetNativeControl.
        /// </summary>
        public TNativeView Control { get; private set; }
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context) : base(context) { }
    }

    public class BoxRenderer : VisualElementRenderer<BoxView>
    {
        public BoxRenderer(Context context) : base(context) { }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context) { }
    }

    public class NavigationRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationRenderer(Context context) : base(context) { }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context) { }
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        public LabelRenderer(Context context) : base(context) { }
    }

    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
        public EditorRenderer(Context context) : base(context) { }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context) { }
    }

    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context) { }
    }

    /// <summary>A scrolling view itself, not a ViewRenderer: its Element is any VisualElement.</summary>
    public class ScrollViewRenderer : global::Android.Views.ViewGroup
    {
        public ScrollViewRenderer(Context context) : base(context) { }

        public VisualElement Element { get; private set; }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e) { }
    }
}
