/*
 * Base page for a wizard hosted in a ConnectionWizardMainPage. Each page holds links to its
 * previous and next pages. Tapping the arrow images in its content switches the host's CurrentPage
 * to the linked page. SetArrows wires the links once and looks up images named LeftArrow and
 * RightArrow, so it must run after Content is set. CheckSerial, SetConnection, ShowClickHere and
 * SerialScanned do nothing or return an empty string here, for subclasses to override.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace PritaRo
{
    public class CustomWizardPage : CustomContentPage
    {
        protected CustomWizardPage previousPage;
        protected CustomWizardPage nextPage;
        protected ConnectionWizardMainPage mainPage;
        /// <summary>
        /// Kept as a field so EnableRightArrow can dim it; it stays null until SetArrows finds an
        /// image with that name.
        /// </summary>
        Image RightArrow;

        public CustomWizardPage(ConnectionWizardMainPage mainPage)
        {
            this.mainPage = mainPage;
        }
        /// <summary>
        /// The base version just awaits an empty task run on the thread pool.
        /// </summary>
        public virtual async Task CheckSerial()
        {
            await Task.Run(() =>
            {
                return;
            });
        }

        public virtual void SetConnection(string serial)
        {}
        public virtual void ShowClickHere()
        {}
        public virtual string SerialScanned()
        {
            return "";
        }

        /// <summary>
        /// Opacity 0.3 doubles as the disabled flag. The right-arrow tap handler compares against
        /// exactly 0.3 and ignores taps while it is set. Before SetArrows runs, this call does
        /// nothing.
        /// </summary>
        public void EnableRightArrow(bool enable)
        {
            if (this.RightArrow != null)
            {
                if (!enable)
                    this.RightArrow.Opacity = 0.3;
                else
                    this.RightArrow.Opacity = 1;
            }
        }
        public void SetArrows(CustomWizardPage _previousPage, CustomWizardPage _nextPage)
        {
            // Returns if either link is already set, so arrows are wired once. If both arguments
            // were null, a later call can still wire them.
            if (this.previousPage!=null||this.nextPage!=null)
                return;

            this.previousPage = _previousPage;
            this.nextPage = _nextPage;

            // FindByName is called on Content, so a null Content throws here.
            Image LeftArrow = (Image)this.Content.FindByName("LeftArrow");
            RightArrow = (Image)this.Content.FindByName("RightArrow");
            if (LeftArrow != null)
            {
                LeftArrow.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath("left_arrow.png"));
                var previousPageTapped = new TapGestureRecognizer();
                previousPageTapped.Tapped += async (object sender, EventArgs e) =>
                {
                    // The page is read when the tap happens, not when the handler is created.
                    if (previousPage!=null)
                    {
                        await Task.Delay(300);
                        mainPage.CurrentPage = previousPage;
                    }
                };
                LeftArrow.GestureRecognizers.Add(previousPageTapped);
            }

            if (RightArrow != null)
            {
                RightArrow.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath("right_arrow.png"));
                var nextPageTapped = new TapGestureRecognizer();
                nextPageTapped.Tapped += async (object sender, EventArgs e) =>
                {
                    // The handler compares against the exact value EnableRightArrow writes.
                    // Example: opacity 0.3 blocks navigation, while 1 lets it continue to the next
                    // page after a 300 ms delay.
                    if (RightArrow.Opacity!=0.3)
                    {
                        if (nextPage != null)
                        {
                            await Task.Delay(300);
                            mainPage.CurrentPage = nextPage;
                        }
                    }

                };
                RightArrow.GestureRecognizers.Add(nextPageTapped);
            }
        }
    }
}
