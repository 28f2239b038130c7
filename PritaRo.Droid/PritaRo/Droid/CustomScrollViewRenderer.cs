/*
 * Android renderer that turns a horizontal CustomScrollView into a paged scroller. When the user
 * lifts a finger, the content snaps with an animation to the nearest page-width boundary. The
 * native HorizontalScrollView is the renderer's first child. Its touch handler is attached on the
 * first scroll change, and every scroll change reports the current offset back to the element
 * through UpdateBounds. Programmatic moves arrive as Position changes. Like snaps, they set
 * positionToUse and post SetPosition to the child's message queue rather than running it inside
 * the event.
 */
using System;
using System.ComponentModel;
using Java.Lang;
using Android.Animation;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using PritaRo;
using PritaRo.Droid;

[assembly: ExportRenderer(typeof(PritaRo.CustomScrollView), typeof(CustomScrollViewRenderer))]

namespace PritaRo.Droid
{
    public class CustomScrollViewRenderer : ScrollViewRenderer
    {
        /// <summary>
        /// Ensures the touch handler is attached to the child only once.
        /// </summary>
        bool handlerSet;     
        public int positionPages = 2;
        private static int SWIPE_MIN_DISTANCE = 5;
        private static int SWIPE_THRESHOLD_VELOCITY = 300;
        /// <summary>
        /// Target horizontal offset in pixels. It is written before SetPosition is posted and read
        /// when SetPosition runs.
        /// </summary>
        public int positionToUse;
        public bool startedUI;
        /// <summary>
        /// Index of the page the last release snapped to.
        /// </summary>
        public int mActiveFeature;
        public int startingPage = -1;

        private double _epsilon = 0.1;

        public CustomScrollViewRenderer(Context context) : base(context)
        {
            handlerSet = false;            
        }        

        /// <summary>
        /// Animates the child's scrollX from its current value to positionToUse. Duration grows
        /// with distance: a full view width takes 500 ms, e.g. moving 300 pixels on a
        /// 1000-pixel-wide view takes 150 ms.
        /// </summary>
        private void SetPosition()
        {
            startedUI = true;
            var animator = ObjectAnimator.OfInt(GetChildAt(0), "scrollX", positionToUse);
                long time = 0;
                float curr = GetChildAt(0).ScrollX;
                float val = (float)System.Math.Abs(positionToUse - curr);
                if(val > 0)
                {
                    time = (long)(500f * (val / MeasuredWidth));
                }

                var cs = (CustomScrollView)Element;
                // DisableTemporaryScroll skips the animation for one move only and is reset here.
                // AnimateScroll set to false makes every move instant.
                if(cs.DisableTemporaryScroll == true)
                {
                    time = 0;
                    cs.DisableTemporaryScroll = false;
                }

                if (cs.AnimateScroll == true)
                {
                    animator.SetDuration(time);
                }
                else
                {
                    animator.SetDuration(0);
                }
                animator.Start();
            startedUI = false;            
            
        }
        

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            var elem = ((CustomScrollView)Element);

            // Pages is copied into positionPages here and again whenever the property changes.
            positionPages = elem.Pages;

            this.ViewTreeObserver.ScrollChanged += new EventHandler(ViewTreeObserver_ScrollChanged);

            // Unsubscribe
            if (e.OldElement != null)
            {
                // The element's PropertyChanged is wired by hand to this class's handler, so the
                // old element is detached first to stop it driving this renderer.
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;
            }

            // Subscribe
            e.NewElement.PropertyChanged += OnElementPropertyChanged;
        }

        private void ViewTreeObserver_ScrollChanged(object sender, EventArgs e)
        {
            var scrollView = (CustomScrollView)Element;
            if (scrollView == null)
            {
                return;
            }

            // The scrollbar is hidden on every scroll change, not just once.
            GetChildAt(0).HorizontalScrollBarEnabled = false;

            // The child is accessed here rather than in OnElementChanged, so the touch handler is
            // attached on the first scroll change.
            if (!handlerSet)
            {
                var hs = (HorizontalScrollView)GetChildAt(0);
                hs.SmoothScrollingEnabled = true;
                GetChildAt(0).Touch +=
                    new EventHandler<Android.Views.View.TouchEventArgs>(
                        ExtendedScrollViewRenderer_Touch);
                handlerSet = true;
            }

            // Reports the child's scroll offset and size, e.g. X 2000 and width 1000 while on the
            // third page, to the element after each scroll change.
            var contentBounds = new Xamarin.Forms.Rectangle(GetChildAt(0).ScrollX,
                GetChildAt(0).ScrollY,
                GetChildAt(0).Width,
                GetChildAt(0).Height);

            scrollView.UpdateBounds(contentBounds);
        }

        private void ExtendedScrollViewRenderer_Touch(object sender, Android.Views.View.TouchEventArgs e)
        {

             // While startedUI is set, touches are consumed so they cannot move the content.
             if (startedUI == true)
            {
                e.Handled = true;
                return;
            }
            if (e.Event.Action == MotionEventActions.Up || e.Event.Action == MotionEventActions.Cancel)
            {
                
                int sw = ((Android.Views.View)sender).MeasuredWidth;

                // Rounds to the nearest page by adding half a width before integer division.
                // ScrollX 1600 with width 1000 gives (1600 + 500) / 1000 = 2, a target of 2000.
                // ScrollX 1400 gives 1 and a target of 1000.
                mActiveFeature = ((this.GetChildAt(0).ScrollX) + (sw / 2)) / sw;
                int scrollTo = mActiveFeature * sw;
                positionToUse = scrollTo;

                // Posting defers the animation until this touch event has been handled. Marking
                // the release handled keeps the scroll view's own fling from competing with the
                // snap.
                this.GetChildAt(0).Post(SetPosition);

                e.Handled = true;

            }
            else
            {
                // Down and move events reach the scroll view unchanged, so dragging works
                // normally.
                e.Handled = false;
            }
            

        }

        protected void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Element == null)
            {
                return;
            }

            //if currentimageViewPosition has changed move to that position..
            if (e.PropertyName == CustomScrollView.PositionProperty.PropertyName)
            {
                var point = ((CustomScrollView)Element).Position;

                // Differences are cut to whole pixels before comparing, so a target less than one
                // pixel away on both axes counts as reached and nothing moves.
                if (System.Math.Abs((int)(GetChildAt(0).ScrollY - point.Y)) < _epsilon && System.Math.Abs((int)(GetChildAt(0).ScrollX - point.X)) < _epsilon)
                {
                    return;
                }


                // Only X becomes the target; Y is used only in the reached check above.
                positionToUse = (int)point.X;
                this.GetChildAt(0).Post(SetPosition);
            }
            else if (e.PropertyName == CustomScrollView.PagesProperty.PropertyName)
            {
                var f = (CustomScrollView)Element;
                positionPages = f.Pages;
            }
            else if (e.PropertyName == CustomScrollView.StartingPageProperty.PropertyName)
            {
                var sp = (CustomScrollView)Element;
                startingPage = sp.StartingPage;
            }

        }
    }
}
