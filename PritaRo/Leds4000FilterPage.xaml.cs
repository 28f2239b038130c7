/*
 * Drives a troubleshooting screen that mirrors a device's front panel with nine tappable LEDs in
 * four groups: Unit, Operation, HD and Network. The constructor builds the LEDs from `boxInfo`,
 * adds the four group labels and hidden zoom popups, and loads the product's groups. Whenever LED
 * states change, for example after an LED tap, closing a popup or the first appearance,
 * `VerifyFilter` keeps only the groups whose conditions match the current LED states, and
 * `UpdateDescriptionList` explains each lit or flashing LED. Tapping a group records it on
 * `WarrantyCheckPage` and opens `TroubleshootingStepsPage`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    public partial class Leds4000FilterPage : CustomContentPage
    {

        /// <summary>
        /// List cell whose whole content is a `LedsCellContentView`.
        /// </summary>
        public class Led4000Cell : ViewCell
        {
            public Led4000Cell()
            {
                View = new LedsCellContentView();
            }
        }

        /// <summary>
        /// Passed on to `TroubleshootingStepsPage` as `steps_main_product_group` when a group is
        /// opened.
        /// </summary>
        public string main_product_group = "";
        /// <summary>
        /// Stops `ListViewTapped` from acting more than once; it is cleared on the first handled
        /// tap and set again in `OnAppearing`.
        /// </summary>
        bool backgroundEnabled = true;
        /// <summary>
        /// Returns true only when the condition text names a color ("Green", "Amber" or "Red",
        /// case-sensitive) and the LED's color is that exact static color. For example, "Unit Green
        /// Flashing" with a `greenColor` LED gives true, but the same text with an `amberColor` LED
        /// gives false.
        /// </summary>
        bool MatchesColor(string name, Color color)
        {
            if(name.Contains("Green") && color == FlashingBoxView.greenColor)
            {
                return true;
            }
            if (name.Contains("Amber") && color == FlashingBoxView.amberColor)
            {
                return true;
            }
            if (name.Contains("Red") && color == FlashingBoxView.redColor)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Decides whether a group should be listed for the current LED states; true means show it.
        /// It first checks compound conditions that span several LEDs and returns true at once if
        /// one holds. If every LED is off it returns false. Otherwise it returns true if any single
        /// LED matches any single condition by type, color and state word.
        /// </summary>
        public bool VerifyFilter(MainXMLHandler.Product product, MainXMLHandler.Group element, FlashingBoxView[] leds)
        {
            // `count` is captured by the lambda below and goes up once per product LED that is
            // visited, so it acts as that LED's index. `ToArray` runs the query exactly once.
            int count = 0;
            // Keeps the product's condition strings whose index is listed in the group's
            // `leds_pos`. For example, leds ["A","B","C"] with `leds_pos` {0,2} gives ["A","C"].
            string[] conditionsToShowElement = product.leds.Where(led => element.leds_pos.Contains(count++)).ToArray();
            bool valueToReturn = false;
            // First pass: only the four exact compound strings below are checked here; any other
            // string is left to the per-LED pass further down.
            foreach (string condition in conditionsToShowElement)
            {
                // True when no LED has any status other than `Off`.
                if (condition == "AllLedsOff")
                {
                    bool existLedOn = false;
                    foreach (FlashingBoxView ledView in leds)
                    {
                        if (ledView.flashingStatus != FlashingBoxView.LedStatus.Off)
                        {
                            existLedOn = true;
                            break;
                        }
                    }
                    if (!existLedOn)
                    {
                        valueToReturn = true;
                    }
                }
                else if (condition == "NotAllLedsOff")
                {
                    bool existLedOn = false;
                    foreach (FlashingBoxView ledView in leds)
                    {
                        if (ledView.flashingStatus != FlashingBoxView.LedStatus.Off)
                        {
                            existLedOn = true;
                            break;
                        }
                    }
                    if (existLedOn)
                    {
                        valueToReturn = true;
                    }
                }
                else if (condition == "Operation Red Solid And Operation Green Solid")
                {
                    bool operationRedOn = false;
                    bool operationGreenOn = false;
                    foreach (FlashingBoxView ledView in leds)
                    {
                        if (ledView.type == "Operation" && ledView.flashingStatus == FlashingBoxView.LedStatus.On)
                        {
                            if (ledView.Color == FlashingBoxView.redColor)
                            {
                                operationRedOn = true;
                            }
                            if (ledView.Color == FlashingBoxView.greenColor)
                            {
                                operationGreenOn = true;
                            }
                        }
                    }
                    if (operationRedOn && operationGreenOn)
                    {
                        valueToReturn = true;
                    }
                }
                else if (condition == "Unit Red Solid And Unit Amber Solid")
                {
                    bool unitRedOn = false;
                    bool unitAmberOn = false;
                    foreach (FlashingBoxView ledView in leds)
                    {
                        if (ledView.type == "Unit" && ledView.flashingStatus == FlashingBoxView.LedStatus.On)
                        {
                            if (ledView.Color == FlashingBoxView.redColor)
                            {
                                unitRedOn = true;
                            }
                            if (ledView.Color == FlashingBoxView.amberColor)
                            {
                                unitAmberOn = true;
                            }
                        }
                    }
                    if (unitRedOn && unitAmberOn)
                    {
                        valueToReturn = true;
                    }
                }
            }
            if (valueToReturn)
            {
                return valueToReturn;
            }
            // If every LED is off, no single-LED condition can match, so the group is hidden.
            bool useOtherVerifications = false;
            foreach (FlashingBoxView ledView in leds)
            {
                if (ledView.flashingStatus != FlashingBoxView.LedStatus.Off)
                {
                    useOtherVerifications = true;
                    break;
                }
            }
            if (!useOtherVerifications)
            {
                return false;
            }
            // Second pass: every LED is tried against every condition. `break` only leaves the
            // inner loop, but once `valueToReturn` is true nothing resets it.
            foreach (FlashingBoxView ledView in leds)
            {
                foreach (string condition in conditionsToShowElement)
                {
                    // The compound conditions were already judged in the first pass and are
                    // skipped here.
                    if (condition == "Operation Red Solid And Operation Green Solid")
                    {
                        continue;
                    }
                    if (condition == "Unit Red Solid And Unit Amber Solid")
                    {
                        continue;
                    }
                    if (condition == "All Leds Off")
                    {
                        continue;
                    }
                    // The condition must contain the LED's type text, such as "Unit", and its
                    // color. The status word then decides: `Flashing` needs "Flashing", `On` needs
                    // "Solid", and any other status needs "Off". For example, "Operation Red
                    // Solid" matches a red Operation LED that is `On`.
                    if (condition.Contains(ledView.type) && MatchesColor(condition, ledView.Color))
                    {
                        if (ledView.flashingStatus == FlashingBoxView.LedStatus.Flashing)
                        {
                            if (condition.Contains("Flashing"))
                            {
                                valueToReturn = true;
                                break;
                            }
                        }
                        else if (ledView.flashingStatus == FlashingBoxView.LedStatus.On)
                        {
                            if (condition.Contains("Solid"))
                            {
                                valueToReturn = true;
                                break;
                            }
                        }
                        else if (condition.Contains("Off"))
                        {
                            valueToReturn = true;
                            break;
                        }
                    }
                }
            }
            return valueToReturn;
        }
        /// <summary>
        /// Replaces the whole group list and hides its scroll indicator.
        /// </summary>
        public void SetListViewSource(MainXMLHandler.Group[] source)
        {
            Leds4000ListView.ItemsSource = source;
            Leds4000ListView.VerticalIndicator = ScrollBarVisibility.Never;
        }
        /// <summary>
        /// Row model for the description list. `notFirst` and `notLast` are 1 by default and are
        /// set to 0 only on the first and last rows.
        /// </summary>
        public class LedDescriptionClass
        {
            public int notLast { get; set; }
            public int notFirst { get; set; }
            public string description { get; set; }
            public string title { get; set; }
            public LedDescriptionClass()
            {
                notLast = 1;
                notFirst = 1;
            }
        }
        /// <summary>
        /// Rebuilds the explanation list from fixed positions in `flashingLeds`. These follow the
        /// order of the non-black `boxInfo` entries: 0 Unit green, 1 Unit amber, 2 Unit red, 3
        /// Operation green, 4 Operation amber, 5 Operation red, 6 HD green, 7 Network green and 8
        /// Network amber. Changing `boxInfo` order breaks these indexes.
        /// </summary>
        public void UpdateDescriptionList()
        {
            List<LedDescriptionClass> descriptions = new List<LedDescriptionClass>();
            if (flashingLeds[0].flashingStatus == FlashingBoxView.LedStatus.Off)
            {
                descriptions.Add(new LedDescriptionClass() { title = "Unit - Green LED - Off", description = "Powered OFF" });
            }
            else if (flashingLeds[0].flashingStatus == FlashingBoxView.LedStatus.On)
            {
                descriptions.Add(new LedDescriptionClass() { title = "Unit - Green LED - On", description = "Powered ON" });
            }
            if (flashingLeds[1].flashingStatus == FlashingBoxView.LedStatus.On)
            {
                descriptions.Add(new LedDescriptionClass() { title = "Unit - Orange LED - On", description = "Powering up, powering down or internal battery" });
            }
            if (flashingLeds[2].flashingStatus == FlashingBoxView.LedStatus.On)
            {
                descriptions.Add(new LedDescriptionClass() { title = "Unit - Red LED - On", description = "Hardware problem" });
            }
            // Flashing and steady states of the same LED carry different meanings, so they are
            // tested as alternatives.
            if (flashingLeds[3].flashingStatus == FlashingBoxView.LedStatus.Flashing)
            {
                descriptions.Add(new LedDescriptionClass() { title = "Operation - Green LED - Flashing", description = "The unit is powering up" });
            }
            else if (flashingLeds[3].flashingStatus == FlashingBoxView.LedStatus.On)
            {
                descriptions.Add(new LedDescriptionClass() { title = "Operation - Green LED - On", description = "The unit is powered up and running" });
            }
            if (flashingLeds[4].flashingStatus == FlashingBoxView.LedStatus.On)
            {
                descriptions.Add(new LedDescriptionClass() { title = "Operation - Orange LED - On", description = "Software non critical error" });
            }
            if (flashingLeds[5].flashingStatus == FlashingBoxView.LedStatus.Flashing)
            {
                descriptions.Add(new LedDescriptionClass() { title = "Operation - Red LED - Flashing", description = "Recording video on usb external device" });
            }
            else if (flashingLeds[5].flashingStatus == FlashingBoxView.LedStatus.On)
            {
                descriptions.Add(new LedDescriptionClass() { title = "Operation - Red LED - On", description = "Software critical error" });
            }
            if (flashingLeds[6].flashingStatus == FlashingBoxView.LedStatus.Flashing)
            {
                descriptions.Add(new LedDescriptionClass() { title = "HD - Green LED - Flashing", description = "The unit is accessing the hard drive" });
            }
            if (flashingLeds[7].flashingStatus == FlashingBoxView.LedStatus.Flashing)
            {
                descriptions.Add(new LedDescriptionClass() { title = "Network - Green LED - Flashing", description = "Network activity is occurring" });
            }
            else if (flashingLeds[7].flashingStatus == FlashingBoxView.LedStatus.On)
            {
                descriptions.Add(new LedDescriptionClass() { title = "Network - Green LED - On", description = "Link with the network estabilished" });
            }
            // The "off" meaning of Network orange is added only while Network green is not off;
            // with both off, no Network orange row appears.
            if (flashingLeds[8].flashingStatus == FlashingBoxView.LedStatus.Off)
            {
                if (flashingLeds[7].flashingStatus != FlashingBoxView.LedStatus.Off)
                {
                    descriptions.Add(new LedDescriptionClass() { title = "Network - Orange LED - Off", description = "A 10 BaseT link is negotiated on the network port" });
                }
            }
            else if (flashingLeds[8].flashingStatus == FlashingBoxView.LedStatus.On)
            {
                descriptions.Add(new LedDescriptionClass() { title = "Network - Orange LED - On", description = "A 100 BaseT link is negotiated on the network port" });
            }
            // Reset every row before marking the ends so the flags stay correct. With three rows,
            // the first gets notFirst 0, the last gets notLast 0, and the middle keeps 1 for both.
            // A single row gets 0 for both.
            foreach(LedDescriptionClass desc in descriptions)
            {
                desc.notLast = 1;
                desc.notFirst = 1;
            }
            if (descriptions.Count > 0)
            {
                descriptions.First().notFirst = 0;
                descriptions.Last().notLast = 0;
            }
            DescriptionListView.ItemsSource = descriptions;
            DescriptionListView.VerticalIndicator = ScrollBarVisibility.Never;
        }
        /// <summary>
        /// Opens the steps page for a tapped group. Clearing `SelectedItem` removes the row
        /// highlight. The `backgroundEnabled` guard ignores further taps until `OnAppearing` runs
        /// again.
        /// </summary>
        public async void ListViewTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            if (!backgroundEnabled)
            {
                return;
            }
            backgroundEnabled = false;
            // The tapped group's title and operation code are stored in `WarrantyCheckPage` static
            // fields before navigating, so they are available later to that page.
            WarrantyCheckPage.issueFromTroubleshooting = ((MainXMLHandler.Group)e.Item).title;
            WarrantyCheckPage.issueCodeFromTroubleshooting = ((MainXMLHandler.Group)e.Item).operation_code;
            if (CheckIfAlreadyTapped())
            {
                return;
            }
            // Passes the same product group and `fromRMA` flag this page was created with, along
            // with the tapped group.
            await Navigation.PushAsync(new TroubleshootingStepsPage(product_group, (MainXMLHandler.Group)e.Item, fromRMA) { steps_main_product_group = main_product_group });
        }

        /// <summary>
        /// Both `product_group` and `productGroup` are set from the constructor argument; the
        /// product lookups use `productGroup`.
        /// </summary>
        string product_group = "";
        bool fromRMA = false;
        BoxInfo[] boxInfo;
        /// <summary>
        /// Array form of `ledsList` in `boxInfo` order; the positions used by
        /// `UpdateDescriptionList` rely on this order.
        /// </summary>
        FlashingBoxView[] flashingLeds;
        List<FlashingBoxView> ledsList;
        /// <summary>
        /// Zoom popups, one per LED group; each is created hidden and disabled.
        /// </summary>
        ZoomedBoxLayout zoomedBoxOperation, zoomedBoxUnit, zoomedBoxHardDisk, zoomedBoxNetwork;
        /// <summary>
        /// Sizing and the first filtering run only on the first `OnAppearing`; later appearances
        /// only restart flashing.
        /// </summary>
        bool firstTimeAppearing = true;
        public string productGroup = "";
        ZoomedBoxLayout[] popupToShow;
        /// <summary>
        /// Static, so it is shared by every instance of this page: set to false when any instance
        /// disappears and back to true when one appears.
        /// </summary>
        public static bool continueAnimations = true;
        /// <summary>
        /// Builds the LED panel, the labels and the zoom popups, then fills the group and
        /// description lists. `fromRMA` is only forwarded to `TroubleshootingStepsPage`.
        /// </summary>
        public Leds4000FilterPage(string product_group, bool fromRMA = false)
        {
            InitializeComponent();
            // Clears any issue left in the shared `WarrantyCheckPage` fields by an earlier use of
            // this page.
            WarrantyCheckPage.issueFromTroubleshooting = "";
            WarrantyCheckPage.issueCodeFromTroubleshooting = "";
            this.product_group = product_group;
            this.fromRMA = fromRMA;
            // Panel layout in display order. Black "none" entries with a null layout are
            // separators and get no LED; there are five of them, leaving nine LEDs. The two
            // trailing booleans are passed on to `FlashingBoxView` as its flashing and solid
            // enabled flags.
            boxInfo = new BoxInfo[] {
                new BoxInfo(Color.Black,"none",null, true, true),

                new BoxInfo(FlashingBoxView.greenColor,"Unit",UnitGreenLayout, false, true),
                new BoxInfo(FlashingBoxView.amberColor,"Unit",UnitAmberLayout, false, true),
                new BoxInfo(FlashingBoxView.redColor,"Unit",UnitRedLayout, false, true),

                new BoxInfo(Color.Black,"none",null, true, true),

                new BoxInfo(FlashingBoxView.greenColor,"Operation",OperationGreenLayout, true, true),
                new BoxInfo(FlashingBoxView.amberColor,"Operation",OperationAmberLayout, false, true),
                new BoxInfo(FlashingBoxView.redColor,"Operation",OperationRedLayout, true, true),

                new BoxInfo(Color.Black,"none",null, true, true),

                new BoxInfo(FlashingBoxView.greenColor,"HD",HDGreenLayout, true, false),

                new BoxInfo(Color.Black,"none",null, true, true),

                new BoxInfo(FlashingBoxView.greenColor,"Network",NetworkGreenLayout, true, true),
                new BoxInfo(FlashingBoxView.amberColor,"Network",NetworkAmberLayout, false, true),

                new BoxInfo(Color.Black,"none",null, true, true)};
            productGroup = product_group;
            // The first product whose `product_type` equals the group is used. If there is none,
            // the list gets no items and no tap handler.
            var product = App.troubleshootingHandler.products.Where(p => p.product_type == productGroup).FirstOrDefault();
            if (product != null)
            {
                Leds4000ListView.ItemsSource = product.groups;
                Leds4000ListView.HasUnevenRows = true;
                Leds4000ListView.ItemTapped += ListViewTapped;
            }
            // Description rows are information only; a tap just clears the selection.
            DescriptionListView.ItemTapped += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };
            DescriptionListView.HasUnevenRows = true;

            int position = -1;
            ledsList = new List<FlashingBoxView>();
            int flashingStep = 0;
            TapGestureRecognizer tapLedGesture = new TapGestureRecognizer();
            tapLedGesture.Tapped += LedTappedTablet;

            // Black entries are skipped, so `flashingStep` numbers only real LEDs from 0 to 8.
            // Each LED is centered in its own background layout.
            foreach (BoxInfo box in boxInfo)
            {
                position++;
                if (box.color != Color.Black)
                {
                    FlashingBoxView tempBoxView = new FlashingBoxView(box, flashingStep++, box.flashingEnabled, box.solidEnabled);
                    ledsList.Add(tempBoxView);
                    box.backgroundLayout.Children.Add(tempBoxView, new Rectangle(.5, .5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
                }
            }

            flashingLeds = ledsList.ToArray();
            // Tablets scale the labels to 1.2 and phones to 0.8.
            double textScale = DependencyService.Get<IDeviceInfoService>().IsTablet() ? 1.2 : .8;
            Label unitText = new Label() { Text = "Unit" };
            unitText.TextColor = Color.White;
            unitText.Scale = textScale;
            unitText.HorizontalTextAlignment = TextAlignment.Start;
            unitText.HorizontalOptions = LayoutOptions.FillAndExpand;
            unitText.LineBreakMode = LineBreakMode.TailTruncation;
            Label unitTextLayout = unitText;
            // The font size is read once from the Unit label and reused for all four labels. Only
            // when the scale is below 1 is it also reduced. For example, a phone gets 0.8 times
            // the default size as well as `Scale` 0.8.
            double fontSize = unitTextLayout.FontSize;
            if (textScale < 1)
            {
                fontSize *= textScale;
            }
            unitTextLayout.FontSize = fontSize;
            UnitLabelLayout.Children.Add(unitTextLayout, new Rectangle(.5, .5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);

            Label operationText = new Label() { Text = "Operation" };
            operationText.TextColor = Color.White;
            operationText.Scale = textScale;
            operationText.HorizontalTextAlignment = TextAlignment.Start;
            operationText.HorizontalOptions = LayoutOptions.FillAndExpand;
            operationText.LineBreakMode = LineBreakMode.TailTruncation;
            Label operationTextLayout = operationText;
            OperationLabelLayout.Children.Add(operationTextLayout, new Rectangle(.5, .5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            operationTextLayout.FontSize = fontSize;

            Label hdText = new Label() { Text = "HD" };
            hdText.TextColor = Color.White;
            hdText.Scale = textScale;
            hdText.HorizontalTextAlignment = TextAlignment.Start;
            hdText.HorizontalOptions = LayoutOptions.FillAndExpand;
            hdText.LineBreakMode = LineBreakMode.TailTruncation;
            Label hdTextLayout = hdText;
            HDLabelLayout.Children.Add(hdTextLayout, new Rectangle(.5, .5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            hdTextLayout.FontSize = fontSize;

            Label networkText = new Label() { Text = "Network" };
            networkText.TextColor = Color.White;
            networkText.Scale = textScale;
            networkText.HorizontalTextAlignment = TextAlignment.Start;
            networkText.HorizontalOptions = LayoutOptions.FillAndExpand;
            networkText.LineBreakMode = LineBreakMode.TailTruncation;
            Label networkTextLayout = networkText;
            NetworkLabelLayout.Children.Add(networkTextLayout, new Rectangle(.5, .5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            networkTextLayout.FontSize = fontSize;

            // Each popup receives the type it shows and the shared `flashingLeds` array.
            zoomedBoxUnit = new ZoomedBoxLayout(this, "Unit", flashingLeds);
            zoomedBoxUnit.IsVisible = false;
            zoomedBoxUnit.IsEnabled = false;

            zoomedBoxOperation = new ZoomedBoxLayout(this, "Operation", flashingLeds);
            zoomedBoxOperation.IsVisible = false;
            zoomedBoxOperation.IsEnabled = false;

            zoomedBoxHardDisk = new ZoomedBoxLayout(this, "HD", flashingLeds);
            zoomedBoxHardDisk.IsVisible = false;
            zoomedBoxHardDisk.IsEnabled = false;

            zoomedBoxNetwork = new ZoomedBoxLayout(this, "Network", flashingLeds);
            zoomedBoxNetwork.IsVisible = false;
            zoomedBoxNetwork.IsEnabled = false;

            // All four popups share one proportional rectangle: centered horizontally, with its
            // center 40% down, 70% wide and 35% high.
            MainLayout.Children.Add(zoomedBoxUnit, new Rectangle(.5, .4, .7, .35), AbsoluteLayoutFlags.All);
            MainLayout.Children.Add(zoomedBoxOperation, new Rectangle(.5, .4, .7, .35), AbsoluteLayoutFlags.All);
            MainLayout.Children.Add(zoomedBoxHardDisk, new Rectangle(.5, .4, .7, .35), AbsoluteLayoutFlags.All);
            MainLayout.Children.Add(zoomedBoxNetwork, new Rectangle(.5, .4, .7, .35), AbsoluteLayoutFlags.All);

            // The order must match the `Position` values of the tap layouts: 0 Unit, 1 Operation,
            // 2 HD and 3 Network. A different value picks the wrong popup or goes out of range.
            popupToShow = new ZoomedBoxLayout[] { zoomedBoxUnit, zoomedBoxOperation, zoomedBoxHardDisk, zoomedBoxNetwork };

            // One recognizer is shared by all four group areas; the sender's `Position` says which
            // one was tapped.
            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (sender, e) =>
            {
                ShowZoomBox(popupToShow[(sender as LayoutBackLed4000).Position]);
            };
            UnitTapLayout.GestureRecognizers.Add(tapGesture);
            OperationTapLayout.GestureRecognizers.Add(tapGesture);
            HDTapLayout.GestureRecognizers.Add(tapGesture);
            NetworkTapLayout.GestureRecognizers.Add(tapGesture);

            // Tapping the dimmed backdrop closes any open popup and refreshes both lists.
            TapGestureRecognizer tapGestureDisableLayout = new TapGestureRecognizer();
            tapGestureDisableLayout.Tapped += (sender, e) =>
            {
                HideZoomBox();
            };
            DisableBackgroundLayout.GestureRecognizers.Add(tapGestureDisableLayout);
            // Fills the descriptions straight away so they match the LEDs' starting states.
            UpdateDescriptionList();

        }
        /// <summary>
        /// Advances the tapped LED's status, then refilters the groups and rebuilds the
        /// descriptions so both lists follow the new LED states.
        /// </summary>
        public void LedTappedTablet(object sender, EventArgs e)
        {
            var senderBox = (FlashingBoxView)sender;
            senderBox.NextFlashingStatus(FlashingBoxView.LedStatus.none);

            var product = App.troubleshootingHandler.products.Where(p => p.product_type == productGroup).FirstOrDefault();

            if (product != null)
            {
                // Each group's first and last flags are reset and then set, as in
                // `UpdateDescriptionList`, so the ends are right whatever filtering was done
                // before.
                var elements = product.groups.Where(element => VerifyFilter(product, element, flashingLeds)).ToArray();
                foreach (var element in elements)
                {
                    element.notLast = 1;
                    element.notFirst = 1;
                }
                if (elements.Length > 0)
                {
                    elements.First().notFirst = 0;
                    elements.Last().notLast = 0;
                }
                SetListViewSource(elements);
                
            }
            UpdateDescriptionList();
        }

        /// <summary>
        /// Hides the backdrop at once, without any fade.
        /// </summary>
        public void EnableBackgroud()
        {
            DisableBackgroundLayout.IsVisible = false;
        }

        /// <summary>
        /// Shows and enables the popup first, then fades it in. Over 500 ms, `d` goes linearly from
        /// 0 to 1, so the backdrop ends at opacity 0.5 and the popup at 1. The final callback
        /// returns false so the animation does not repeat.
        /// </summary>
        void ShowZoomBox(ZoomedBoxLayout zoomedLayout)
        {
            zoomedLayout.IsEnabled = true;
            zoomedLayout.IsVisible = true;
            DisableBackgroundLayout.Opacity = 0;
            DisableBackgroundLayout.IsVisible = true;
            this.Animate("animation", (d) =>
            {
                DisableBackgroundLayout.Opacity = (d / 2);
                zoomedLayout.Opacity = d;
            }
            , 0, 1, 1, 500, Easing.Linear, null, () =>
            {
                return false;
            });
        }

        /// <summary>
        /// Closes every visible popup after refiltering the groups and rebuilding the descriptions.
        /// The LED states may have been changed inside a popup, so both lists are refreshed first.
        /// </summary>
        public void HideZoomBox()
        {
            var product = App.troubleshootingHandler.products.Where(p => p.product_type == productGroup).FirstOrDefault();

            if (product != null)
            {
                var elements = product.groups.Where(element => VerifyFilter(product, element, flashingLeds)).ToArray();
                foreach (var element in elements)
                {
                    element.notLast = 1;
                    element.notFirst = 1;
                }
                if (elements.Length > 0)
                {
                    elements.First().notFirst = 0;
                    elements.Last().notLast = 0;
                }
                SetListViewSource(elements);

            }
            UpdateDescriptionList();
            foreach (var popup in popupToShow)
            {
                if (popup.IsVisible)
                {
                    // The fade starts at `d` = 1, so the backdrop starts at 0.5; setting 0.5 first
                    // gives no jump in opacity.
                    DisableBackgroundLayout.Opacity = .5;
                    this.Animate("animation", (d) =>
                    {
                        DisableBackgroundLayout.Opacity = (d / 2);
                        popup.Opacity = d;
                    }
                    , 1, 0, 1, 500, Easing.Linear, null, () =>
                    {
                        popup.IsEnabled = false;
                        popup.IsVisible = false;
                        DisableBackgroundLayout.IsVisible = false;
                        return false;
                    });
                }
            }
        }

        /// <summary>
        /// Fades out a single given popup and its backdrop, in the same way as the loop above, but
        /// without refiltering the lists.
        /// </summary>
        public void HideZoomBox(ZoomedBoxLayout zoomedLayout)
        {
            DisableBackgroundLayout.Opacity = .5;
            this.Animate("animation", (d) =>
            {
                DisableBackgroundLayout.Opacity = (d / 2);
                zoomedLayout.Opacity = d;
            }
            , 1, 0, 1, 500, Easing.Linear, null, () =>
            {
                zoomedLayout.IsEnabled = false;
                zoomedLayout.IsVisible = false;
                DisableBackgroundLayout.IsVisible = false;
                return false;
            });
        }

        /// <summary>
        /// Clears the shared `continueAnimations` flag when the page leaves the screen.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            continueAnimations = false;
        }

        /// <summary>
        /// Makes this page current, allows taps on groups again, and either does first-time setup
        /// or restarts flashing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set before the `SetFlashing` calls further down, so they run with the flag already
            // true.
            continueAnimations = true;
            MainTroubleshootingPage.currentPage = this;
            backgroundEnabled = true;
            DescriptionListView.VerticalIndicator = ScrollBarVisibility.Never;
            Leds4000ListView.VerticalIndicator = ScrollBarVisibility.Never;

            if (firstTimeAppearing)
            {
                foreach (var view in flashingLeds)
                {
                    var aView = (VisualElement)view;
                    // Each LED gets a square side of two thirds of the smaller side of the Unit
                    // green layout. For example, 60 by 45 gives 45 / 1.5 = 30. This uses sizes
                    // known only once the page has a layout, which is why it is done here rather
                    // than in the constructor.
                    var minSize = Math.Min(UnitGreenLayout.Width, UnitGreenLayout.Height);
                    aView.HeightRequest = minSize / 1.5;
                    aView.WidthRequest = minSize / 1.5;
                }
                // The popups size their own LED boxes at the same point.
                zoomedBoxUnit.FixLedBoxesSizes();
                zoomedBoxOperation.FixLedBoxesSizes();
                zoomedBoxHardDisk.FixLedBoxesSizes();
                zoomedBoxNetwork.FixLedBoxesSizes();

                var product = App.troubleshootingHandler.products.Where(p => p.product_type == productGroup).FirstOrDefault();

                if (product != null)
                {
                    var elements = product.groups.Where(element => VerifyFilter(product, element, flashingLeds)).ToArray();
                    foreach (var element in elements)
                    {
                        element.notLast = 1;
                        element.notFirst = 1;
                    }
                    if (elements.Length > 0)
                    {
                        elements.First().notFirst = 0;
                        elements.Last().notLast = 0;
                    }
                    SetListViewSource(elements);
                }
                UpdateDescriptionList();

            }
            else
            {
                // On a return to the page, only LEDs already in the `Flashing` state are started
                // again. This covers the panel LEDs and the LED boxes in each of the four popups.
                foreach (var view in ledsList)
                {
                    if (view.flashingStatus == FlashingBoxView.LedStatus.Flashing)
                    {
                        view.SetFlashing();
                    }
                }
                foreach (var view in zoomedBoxUnit.zoomedBoxGrid.zoomedLedBoxLayout.ledBoxes)
                {
                    if (view.boxFlashing.flashingStatus == FlashingBoxView.LedStatus.Flashing)
                    {
                        view.boxFlashing.SetFlashing();
                    }
                }
                foreach (var view in zoomedBoxOperation.zoomedBoxGrid.zoomedLedBoxLayout.ledBoxes)
                {
                    if (view.boxFlashing.flashingStatus == FlashingBoxView.LedStatus.Flashing)
                    {
                        view.boxFlashing.SetFlashing();
                    }
                }
                foreach (var view in zoomedBoxHardDisk.zoomedBoxGrid.zoomedLedBoxLayout.ledBoxes)
                {
                    if (view.boxFlashing.flashingStatus == FlashingBoxView.LedStatus.Flashing)
                    {
                        view.boxFlashing.SetFlashing();
                    }
                }
                foreach (var view in zoomedBoxNetwork.zoomedBoxGrid.zoomedLedBoxLayout.ledBoxes)
                {
                    if (view.boxFlashing.flashingStatus == FlashingBoxView.LedStatus.Flashing)
                    {
                        view.boxFlashing.SetFlashing();
                    }
                }
            }
            // Cleared after either branch so that first-time setup runs only once per page
            // instance.
            firstTimeAppearing = false;

        }
    }
}
