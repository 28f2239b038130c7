// Stand-in for Android.Views, Android.Util and Android.Animation: views keep what is set on them, the display is
// the device stand-in's screen, and an animation ends at once.
using System;
using Android.Content;
using Android.Graphics.Drawables;

#pragma warning disable CS0067 // events nothing raises: there is no screen to touch or scroll

namespace Android.Views
{
    [Flags]
    public enum GravityFlags { CenterHorizontal = 1, CenterVertical = 16, Center = 17 }
    [Flags]
    public enum SoftInput { AdjustResize = 16, AdjustPan = 32 }
    public enum MotionEventActions { Up = 1, Cancel = 3 }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; set; }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        public event EventHandler ScrollChanged;
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public Drawable Background { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int ScrollX { get; set; }
        public int ScrollY { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int MeasuredWidth { get; set; }
        public bool HorizontalScrollBarEnabled { get; set; }
        public bool VerticalScrollBarEnabled { get; set; }
        public bool ScrollbarFadingEnabled { get; set; }
        public bool Focusable { get; set; }
        public bool Clickable { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        public event EventHandler<TouchEventArgs> Touch;

        public void SetPadding(int left, int top, int right, int bottom) =>
            (PaddingLeft, PaddingTop, PaddingRight, PaddingBottom) = (left, top, right, bottom);

        public bool Post(Action action)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
            return true;
        }

        protected virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(MotionEvent e) { Event = e; }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }

        /// <summary>Null: nothing lays children out here.</summary>
        public View GetChildAt(int index) => null;
    }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing here, where Android sets how the window reacts to the soft keyboard.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode) { }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Sets only X here; Android fills in Y as well.
        /// </summary>
        public void GetSize(Android.Graphics.Point outSize) => outSize.X = StandIn.DeviceSettings.ScreenWidthPixels;

        public void GetRealMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = StandIn.DeviceSettings.ScreenWidthPixels;
            outMetrics.Density = StandIn.DeviceSettings.ScreenDensity;
        }
    }
}

// Imported by the app, no member used.
namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Sp = 2 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public float Density { get; set; }
    }
}

namespace Android.Animation
{
    public class ObjectAnimator : Java.Lang.Object
    {
        Java.Lang.Object target;
        string propertyName;
        int[] values;

        public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values) =>
            new ObjectAnimator { target = target, propertyName = propertyName, values = values };

        /// <summary>
        /// The duration is ignored here; Android animates over it.
        /// </summary>
        public ObjectAnimator SetDuration(long duration) => this;

        /// <summary>Sets the last value at once (animations are off), e.g. "scrollX" sets ScrollX.</summary>
        public void Start() =>
            target.GetType().GetProperty(char.ToUpperInvariant(propertyName[0]) + propertyName.Substring(1))?.SetValue(target, values[^1]);
    }
}
