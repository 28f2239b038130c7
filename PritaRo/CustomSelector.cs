/*
 * Turns a single-line label into a picker. Tapping the label loads the stored string array into a
 * CustomListPopup and fades the popup in. Picking a row sets the label's text, fades the popup out
 * and then raises SelectedListPopupItem. SetCustomPopup must be called before any tap or
 * SetPopupTitle, since both use the popup field without a null check. SetPopupListSource only
 * stores the array, which is pushed to the popup again on each tap. Tapping the popup's outer
 * background fades it out with no choice made.
 */
using System;
using Xamarin.Forms;

namespace PritaRo
{
    public class CustomSelector : CustomLabel
    {
        CustomListPopup customListPopup;

        public delegate void SelectedItemHandler(string itemSelected);
        public event SelectedItemHandler SelectedListPopupItem;

        /// <summary>
        /// This flag is separate from IsEnabled; both must be true for a tap to open the popup.
        /// </summary>
        bool tapEnabled = true;
        public void TapEnabled(bool enabled)
        {
            tapEnabled = enabled;
        }

        string[] sourceList;

        TapGestureRecognizer gestureOpenPopup = new TapGestureRecognizer();
        bool firstTime = true;

        public CustomSelector()
        {
            MaxLines = 1;

            gestureOpenPopup.Tapped += (sender, e) =>
            {
                if (!tapEnabled)
                    return;

                if (!IsEnabled)
                    return;

                customListPopup.SetListSource(sourceList);

                ShowPopup();
            };
            GestureRecognizers.Add(gestureOpenPopup);
        }

        public void SetPopupTitle(string title)
        {
            customListPopup.SetTitle(title);
        }

        public void SetPopupListSource(string[] items)
        {
            sourceList = items;
        }

        public void ShowPopup()
        {
            customListPopup.Opacity = 0;
            customListPopup.IsVisible = true;
            // Fades opacity from 0 to 1 over 500 ms, and the repeat callback returns false, so it
            // runs once. The show and hide animations share the name "animation", so starting one
            // cancels any running one.
            this.Animate("animation", new Action<double>(e => customListPopup.Opacity = e), 0, 1, 1, 500, Easing.Linear, null, () => false);
        }

        public void HidePopup()
        {
            // The finished callback sets IsVisible to false once opacity reaches 0, so the faded
            // popup stops catching taps.
            this.Animate("animation", new Action<double>(e => customListPopup.Opacity = e), 1, 0, 1, 500, Easing.Linear, new Action<double, bool>((a, b) => customListPopup.IsVisible = false), () => false);
        }

        public void SetCustomPopup(CustomListPopup customPopup)
        {
            customListPopup = customPopup;

            TapGestureRecognizer gestureHidePopup = new TapGestureRecognizer();
            gestureHidePopup.Tapped += (sender, e) =>
            {
                HidePopup();
            };
            // The gesture is attached to the full-grid translucent box, so a tap outside the
            // centre content dismisses the popup.
            customListPopup.clickableBoxBackPopup.GestureRecognizers.Add(gestureHidePopup);


            customListPopup.SelectedPopupItem += (itemSelected) =>
            {
                Text = itemSelected;
                this.Animate("animation", new Action<double>(e => customListPopup.Opacity = e), 1, 0, 1, 500, Easing.Linear, new Action<double, bool>((a, b) =>
                {
                    customListPopup.IsVisible = false;

                    // Raised only after the fade-out completes, so listeners see the popup already
                    // hidden and the label text already updated.
                    this.SelectedListPopupItem?.Invoke(itemSelected);
                }), () => false);

            };
        }
    }
}
