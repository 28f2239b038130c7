/*
 * Provides an LED indicator box that moves between off, solid and flashing by animating its
 * opacity, and a zoomed panel that shows enlarged copies of the LEDs of one type. ZoomedBoxLayout
 * picks the LEDs whose type matches, and ZoomedBoxGrid places a title above a ZoomedLedBoxLayout
 * that spreads one LedBox copy per LED across the width. Tapping a copy advances the copy's own
 * status, then forces that same status onto the original LED so the two stay in step.
 * FixLedBoxesSizes squares each copy from its measured width, so it only works after a layout
 * pass. The flashing loop keeps running while the page's static continueAnimations flag is true.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using Xamarin.Forms;

namespace PritaRo
{
    public class LayoutBackLed4000 : StackLayout
    {
        public int Position { get; set; }
    }

    // info that is passed to grid and zoomed leds grid to create the leds boxes
    public partial class BoxInfo
    {
        public string type;
        public AbsoluteLayout backgroundLayout;
        public bool flashingEnabled = true;
        public bool solidEnabled = true;

        /// <summary>
        /// Zoomed copies pass a null background layout and true for both flags here, but LedBox
        /// then hands the original LED's flags straight to the FlashingBoxView constructor.
        /// </summary>
        public BoxInfo(Color color, string type, AbsoluteLayout backgroundLayout, bool flashingEnabled = true,
            bool solidEnabled = true)
        {
            this.color = color;
            this.type = type;
            this.backgroundLayout = backgroundLayout;
            this.flashingEnabled = flashingEnabled;
            this.solidEnabled = solidEnabled;
        }
    }

    public class FlashingBoxView : CustomBoxView
    {
        //type of led, gps, ais, etc
        public string type = "Unit";

        //enum that values off flashing, on
        public enum LedStatus
        {
            /// <summary>
            /// none is not a display state: as the default argument of NextFlashingStatus it means
            /// "advance along the cycle", and it is what NextFlashingStatus returns for black
            /// boxes.
            /// </summary>
            none,
            On,
            Flashing,
            Off
        };

        //current enum status
        public LedStatus flashingStatus = LedStatus.Off;

        //opacity where the led is starting to animate
        public double startingOpacity = 0.3;

        /// <summary>
        /// Holds "led" plus the box number, and GetCurrentName appends the state name to it.
        /// </summary>
        public string name = "";

        public bool flashingEnabled = true;
        public bool solidEnabled = true;

        public static Color redColor = Color.FromRgb(233, 63, 55);
        public static Color amberColor = Color.FromRgb(238, 127, 61);
        public static Color greenColor = Color.FromRgb(122, 243, 65);

        /// <summary>
        /// Set while a Set method's animation is in its first run; until it clears, any further Set
        /// call returns at once and leaves flashingStatus unchanged.
        /// </summary>
        private bool animationStarted = false;

        private void SetFlashingOpacity(double d)
        {
            // The loop feeds d from -1 to 1, so its absolute value dims from 1 to 0 and back to 1;
            // an exact 0 becomes startingOpacity, e.g. d = -0.5 gives 0.5 and d = 0 gives 0.3.
            Opacity = Math.Abs(d) == 0 ? startingOpacity : Math.Abs(d);
        }

        private string GetCurrentName()
        {
            // For name "led3", On gives "led3Solid" and Flashing gives "led3Flashing"; Off and
            // none both give "led3Off".
            string stateName = "Off";
            if (flashingStatus == LedStatus.On)
            {
                stateName = "Solid";
            }
            else if (flashingStatus == LedStatus.Flashing)
            {
                stateName = "Flashing";
            }
            return name + stateName;
        }

        public FlashingBoxView(BoxInfo info, int number, bool flashingEnabled = true,
            bool solidEnabled = true)
        {
            // Black boxes start fully opaque and never change, since NextFlashingStatus ignores
            // them; coloured boxes start dim at startingOpacity.
            Opacity = info.color == Color.Black ? 1 : startingOpacity;
            Color = info.color;
            type = info.type;
            name = "led" + number.ToString();
            this.flashingEnabled = flashingEnabled;
            this.solidEnabled = solidEnabled;
        }

        //sets to flashing
        public void SetFlashing()
        {
            if (animationStarted)
                return;

            animationStarted = true;
            // First stage ramps opacity from startingOpacity to 1 over 500 ms; its repeat callback
            // clears animationStarted and returns false, so the guard only covers this ramp.
            this.Animate("animation", d =>
                {
                    Opacity = d;
                }, startingOpacity, 1.0, 1, 500, Easing.Linear,
                (c, b) =>
                {
                    // Second stage loops a 1000 ms dip-and-rise while continueAnimations is true;
                    // Xamarin.Forms aborts a running animation when another starts under the same
                    // name, so a later SetOff or SetSolid call ends this loop.
                    this.Animate("animation", SetFlashingOpacity, -1, 1, 1, 1000, Easing.Linear, null, () => Leds4000FilterPage.continueAnimations);
                }, () =>
                {
                    animationStarted = false;
                    return false;
                });

            // The status is recorded at once, before the ramp finishes.
            flashingStatus = LedStatus.Flashing;
        }

        //sets to off the led
        private void SetOff()
        {
            if (animationStarted)
                return;

            animationStarted = true;
            // A 10 ms animation that just holds opacity at startingOpacity; running it under the
            // shared name "animation" is what stops any flashing loop.
            this.Animate("animation", d =>
                {
                    Opacity = startingOpacity;
                }, 1, 10, Easing.Linear, null,
                () =>
                {
                    animationStarted = false;
                    return false;
                });

            flashingStatus = LedStatus.Off;
        }

        //sets to solid the led
        private void SetSolid()
        {
            if (animationStarted)
                return;

            animationStarted = true;
            // Same short animation as SetOff but pinning opacity at 1, which also replaces a
            // running flash.
            this.Animate("animation", d =>
                {
                    Opacity = 1.0;
                }, startingOpacity, 1.0, 1, 10, Easing.Linear, null,
                () =>
                {
                    animationStarted = false;
                    return false;
                });

            flashingStatus = LedStatus.On;
        }

        //function that gives the next status
        public LedStatus NextFlashingStatus(LedStatus statusToSet = LedStatus.none)
        {
            // Black boxes report none and keep their status, so a tap on one changes nothing.
            if (Color == Color.Black)
            {
                return LedStatus.none;
            }

            // Cycle is Off → Solid → Flashing → Off, with disabled states skipped: On with
            // flashing disabled goes to Off, and Off with solid disabled goes to Flashing.
            if (statusToSet == LedStatus.none)
            {
                if (flashingStatus == LedStatus.On) //current on, go to flashing
                {
                    if(flashingEnabled)
                        SetFlashing();
                    else
                        SetOff();
                }
                else if (flashingStatus == LedStatus.Off) //current off, go to solid
                {
                    if(solidEnabled)
                        SetSolid();
                    else
                        SetFlashing();
                }
                else //current flashing, go to off
                {
                    SetOff();
                }
            }
            else
            {
                // An explicit status is applied as asked and ignores both enabled flags.
                if (statusToSet == LedStatus.Flashing)
                {
                    SetFlashing();
                }
                else if (statusToSet == LedStatus.On)
                {
                    SetSolid();
                }
                else
                {
                    SetOff();
                }
            }

            // If the animation guard rejected the Set call, this returns the old status.
            return flashingStatus;
        }
    }

    //grid with enlarged leds info, used in Leds4000FilterPage.
    public class ZoomedBoxLayout : AbsoluteLayout
    {
        public ZoomedBoxGrid zoomedBoxGrid;

        public ZoomedBoxLayout(Leds4000FilterPage mainPage, string type,
            FlashingBoxView[] allLeds)
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            VerticalOptions = LayoutOptions.Center;
            Padding = new Thickness(10, 10, 10, 10);

            BackgroundColor = Color.Black;
            // Starts fully transparent, so the panel stays invisible until its Opacity is raised.
            Opacity = 0;

            // Only LEDs whose type equals the type string become copies, and that string is also
            // the panel title.
            zoomedBoxGrid = new ZoomedBoxGrid(type, allLeds.Where(led => led.type == type).ToArray());
            Children.Add(zoomedBoxGrid, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }

        //Fix the leds for the screen size
        public void FixLedBoxesSizes()
        {
            zoomedBoxGrid.FixLedBoxesSizes();
        }

        //created this grid to be able to move between the differents elements of the zoomed box
        public class ZoomedBoxGrid : Grid
        {
            public ZoomedLedBoxLayout zoomedLedBoxLayout;
            private ZoomedBoxButton zoomedBoxButton;
            public ZoomedBoxButton ZoomedCloseButton => zoomedBoxButton;

            public ZoomedBoxGrid(string title, FlashingBoxView[] associationsLeds)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand;
                VerticalOptions = LayoutOptions.FillAndExpand;

                // Splits the height 35:65 between the title row and the LED row.
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = new GridLength(35, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(65, GridUnitType.Star)}
                };

                ZoomedBoxLabel titleLabel = new ZoomedBoxLabel(title);
                Children.Add(titleLabel, 0, 1, 0, 1);

                zoomedLedBoxLayout = new ZoomedLedBoxLayout(associationsLeds);

                Children.Add(zoomedLedBoxLayout, 0, 1, 1, 2);
            }

            //Fix the leds for the screen size
            public void FixLedBoxesSizes()
            {
                zoomedLedBoxLayout.FixLedBoxesSizes();
            }

            //grid layout for the zoomed leds
            public class ZoomedLedBoxLayout : AbsoluteLayout
            {
                public LedBox[] ledBoxes;

                public ZoomedLedBoxLayout(FlashingBoxView[] associationsLeds)
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand;
                    VerticalOptions = LayoutOptions.FillAndExpand;

                    int ledsNumber = associationsLeds.Length;
                    int associationIndex = 0;
                    int index = 0;

                    ledBoxes = new LedBox[ledsNumber];
                    // Divides the width into ledsNumber + 1 equal gaps; for 3 LEDs space is 0.25,
                    // giving x = 0.25, 0.5 and 0.75.
                    double space = 1 / (double) (ledsNumber + 1);
                    for (int i = 0; i < associationsLeds.Length; i++)
                    {
                        if (associationsLeds[i] != null)
                        {
                            // index counts only real LEDs so box numbers stay consecutive, while
                            // associationIndex also advances on nulls and keeps every slot in its
                            // position.
                            LedBox ledBox = new LedBox(new BoxInfo(associationsLeds[i].Color, associationsLeds[i].type,
                                null, true, true), associationsLeds[i], index++);
                            // X and width are proportional to the layout, with width at 0.16 of
                            // it; the height is left to AutoSize until FixLedBoxesSizes sets it.
                            Children.Add(ledBox.BoxFlashing, new Rectangle(space * (associationIndex + 1), 0.3, 0.16,
                                    AbsoluteLayout.AutoSize),
                                AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
                            ledBoxes[associationIndex] = ledBox;
                        }
                        else
                        {
                            // A null slot is kept so ledBoxes indices match the input array.
                            ledBoxes[associationIndex] = null;
                        }

                        ++associationIndex;
                    }
                }

                //Fix the leds for the screen size
                public void FixLedBoxesSizes()
                {
                    foreach (LedBox ledBox in ledBoxes)
                    {
                        if (ledBox != null)
                        {
                            // Width is only known after layout, and copying it into HeightRequest
                            // makes each box square.
                            ledBox.BoxFlashing.HeightRequest = ledBox.BoxFlashing.Width;
                        }
                    }
                }

                //led that can be switched on and of
                public class LedBox
                {
                    public FlashingBoxView boxFlashing;
                    private FlashingBoxView toAssociate;
                    public BoxView BoxFlashing => boxFlashing;

                    private TapGestureRecognizer tapRecognizer;

                    public void TappedLed(object sender, EventArgs e)
                    {
                        // sender is the zoomed copy, whose own status decides the next state, e.g.
                        // Off → On when solid is enabled.
                        FlashingBoxView.LedStatus status = ((FlashingBoxView) sender).NextFlashingStatus();

                        if (toAssociate != null)
                        {
                            // Forcing the copy's result onto the original keeps both matching even
                            // when their statuses had drifted apart, since the explicit branch
                            // ignores the original's cycle.
                            toAssociate.NextFlashingStatus(status);
                        }
                    }

                    public LedBox(BoxInfo info, FlashingBoxView toAssociate, int number)
                    {
                        this.toAssociate = toAssociate;
                        // The copy takes the original's enabled flags so both follow the same
                        // cycle, but it starts at Off whatever state the original is in.
                        boxFlashing = new FlashingBoxView(info, number, toAssociate.flashingEnabled,
                            toAssociate.solidEnabled);

                        //create gesture recognizers
                        tapRecognizer = new TapGestureRecognizer();
                        tapRecognizer.Tapped += TappedLed;
                        boxFlashing.GestureRecognizers.Add(tapRecognizer);
                    }
                }
            }


            //label for zoomed box
            public class ZoomedBoxLabel : CustomLabelTitle
            {
                public ZoomedBoxLabel(string title) : base()
                {
                    Text = title;
                    TextColor = Color.White;
                    HorizontalOptions = LayoutOptions.Center;
                }
            }

            //button for zoomed box to close
            public class ZoomedBoxButton : CustomButton
            {
                public ZoomedBoxButton() : base()
                {
                    Text = "Close";
                    HorizontalOptions = LayoutOptions.Center;
                    VerticalOptions = LayoutOptions.Center;
                }
            }
        }
    }
}
