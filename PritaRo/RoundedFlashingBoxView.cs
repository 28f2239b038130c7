/*
 * Drives a rounded box that shows an LED state (off, solid or flashing) by animating its Opacity
 * and, optionally, swapping between two colours. Callers go through SetFlashingStatus, which
 * applies the colour and then runs one of the three private setters. Every setter shares the
 * "animation" handle and the animationStarted flag, so a request that arrives while another
 * setter's animation is still starting is refused and returns false. Flashing keeps repeating
 * while FourLedsFilterPage.continueAnimations is true.
 */
using Plugin.Messaging;

using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PritaRo {
    public class RoundedFlashingBoxView : CustomBoxView {
        public enum LedStatus { none, On, Flashing, Off }
        public string type = "Unit";
        public LedStatus flashingStatus = LedStatus.Off;
        /// <summary>
        /// Opacity used for the dim state; a new box starts at this value.
        /// </summary>
        public double startingOpacity = 0.3;
        public string name = "";
        bool firstTime = true;
        public static Color RedBox, OrangeBox, YellowBox, BlueBox, GreenBox, OffBox;
        public Color? alternateLedColor, saveCurrentBoxColor;

        static RoundedFlashingBoxView ()
        {
            RedBox = Color.FromRgb (209, 57, 49);
            OrangeBox = Color.FromRgb (255, 165, 0);
            YellowBox = Color.FromRgb (255, 255, 0);
            BlueBox = Color.FromRgb (0, 92, 229);
            GreenBox = Color.FromRgb (110, 218, 58);
            // The off colour is lightened by 0.3 luminosity.
            OffBox = Color.FromRgb (7, 42, 45).AddLuminosity (0.3);
        }

        private string GetCurrentName ()
        {
            string status = "Off";
            if (flashingStatus == LedStatus.On) {
                status = "Solid";
            } else if (flashingStatus == LedStatus.Flashing) {
                status = "Flashing";
            }
            return this.name + status;
        }

        public RoundedFlashingBoxView ()
        {
            this.Opacity = startingOpacity;
        }
        bool animationStarted = false;
        /// <summary>
        /// Runs a 500 ms fade-in from startingOpacity to 1, then a 1000 ms sweep of d from -1 to 1.
        /// The sweep repeats while continueAnimations holds. Because Math.Abs(d) is used, each
        /// sweep goes 1 → 0 → 1, for example d = -0.5 gives opacity 0.5. A d of exactly 0 maps to
        /// startingOpacity instead of full transparency.
        /// </summary>
        private bool SetFlashing ()
        {
            if (animationStarted)
                return false;
            animationStarted = true;
            this.Animate ("animation", d => {
                if (alternateLedColor != null)
                    this.Opacity = 1;
                else
                    this.Opacity = d;
                }, startingOpacity, 1,1, 500, Easing.Linear, (c, b) => 
                this.Animate ("animation", d => {
                    // With an alternate colour, opacity stays at 1 and the colour toggles instead.
                    // Near the ends of a sweep (o ≥ 0.95) the current colour is saved once and the
                    // alternate is shown. Near the middle (o ≤ 0.1, d not exactly 0) the saved
                    // colour is restored and cleared, so each sweep shows base, alternate, base.
                    if (alternateLedColor != null) {
                        double o = Math.Abs(d) == 0 ? startingOpacity : (Math.Abs(d));
                        if (o >= .95) {
                            if (saveCurrentBoxColor == null)
                                saveCurrentBoxColor = this.CurrentBoxColor;
                            CurrentBoxColor = alternateLedColor.Value;
                        } else if (o <= 0.1 && saveCurrentBoxColor != null) {
                            CurrentBoxColor = saveCurrentBoxColor.Value;
                            saveCurrentBoxColor = null;
                        }
                        this.Opacity = 1;
                    } else
                        this.Opacity = Math.Abs(d)==0 ? startingOpacity : (Math.Abs (d));
                }, -1, 1, 1, 1000, Easing.Linear, null, 
                ()=> FourLedsFilterPage.continueAnimations), () => { animationStarted = false; return false; });
            flashingStatus = LedStatus.Flashing;
            return true;
        }

        /// <summary>
        /// Sets the off colour, overriding the colour set by SetFlashingStatus, then holds opacity
        /// at startingOpacity through a 10 ms animation on the shared handle.
        /// </summary>
        private bool SetOff ()
        {
            if (animationStarted)
                return false;
            this.Color = OffBox;
            CurrentBoxColor = OffBox;
            animationStarted = true;
            this.Animate ("animation", d => this.Opacity = startingOpacity, 1, 10, Easing.Linear, null, () => { animationStarted = false; return false; });
            flashingStatus = LedStatus.Off;
            return true;
        }

        private bool SetSolid ()
        {
            if (animationStarted)
                return false;
            animationStarted = true;
            // A 10 ms animation that pins opacity at 1.
            this.Animate ("animation", d => this.Opacity = 1, startingOpacity, 1, 1,10, Easing.Linear, null, () => { animationStarted = false; return false; });
            flashingStatus = LedStatus.On;
            return true;
        }

        /// <summary>
        /// The colour and alternate colour are applied even when the setter refuses the change.
        /// LedStatus.none changes nothing else and returns false.
        /// </summary>
        public bool SetFlashingStatus (Color color, LedStatus statusToSet = LedStatus.none, Color? alternateColor = null)
        {
            this.Color = color;
            CurrentBoxColor = color;
            alternateLedColor = alternateColor;
            firstTime = false;
            switch (statusToSet) {
                case LedStatus.On:
                    return SetSolid ();
                case LedStatus.Off:
                    return SetOff ();
                case LedStatus.Flashing:
                    return SetFlashing ();
            }
            return false;
        }
    }
}
