/*
 * Lets the user rebuild the front-panel state of a recorder with six LEDs and narrows a product's
 * troubleshooting groups to the ones that match it. Tapping one of the six LED areas opens a popup
 * of colour and state choices. Picking a choice copies that colour and state onto the matching LED
 * in flashingLeds. UpdateDescriptionList then lists what the LED pattern means, and
 * UpdateFaultList keeps only the groups that VerifyFilter accepts. Tapping a remaining group
 * records its title and code in WarrantyCheckPage's static fields and pushes
 * TroubleshootingStepsPage. OnAppearing must run once, after layout, to size every LED before any
 * list update is useful.
 */
using PritaRo;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    public partial class ELRecorderLedsFilterPage : CustomContentPage
    {
        /// <summary>
        /// Static, so it is shared by every instance of this page. OnDisappearing clears it and
        /// OnAppearing sets it again, together with FourLedsFilterPage's flag of the same name.
        /// </summary>
        public static bool continueAnimations = true;

        /// <summary>
        /// Passed on unchanged to TroubleshootingStepsPage as steps_main_product_group when a fault
        /// group is tapped.
        /// </summary>
        public String main_product_group = "";
        RoundedFlashingBoxView PowerBoxView;
        RoundedFlashingBoxView HDDBoxView;
        RoundedFlashingBoxView OperBoxView;
        RoundedFlashingBoxView LAN0BoxView;
        RoundedFlashingBoxView LAN1BoxView;
        RoundedFlashingBoxView PowerMaxBoxView;

        RoundedFlashingBoxView PopupLedBlackView;
        RoundedFlashingBoxView PopupLedGreenSolidView;
        RoundedFlashingBoxView PopupLedGreenFlashingView;
        RoundedFlashingBoxView PopupLedBlueSolidView;
        RoundedFlashingBoxView PopupLedBlueFlashingView;
        RoundedFlashingBoxView PopupLedRedSolidView;
        RoundedFlashingBoxView PopupLedRedFlashingView;

        RoundedFlashingBoxView PopupLedBlackView1Column;
        RoundedFlashingBoxView PopupLedGreenSolidOrFlashingView1Column;
        RoundedFlashingBoxView PopupLedRedSolidView1Column;
        RoundedFlashingBoxView PopupLedRedGreenFlashingView1Column;
        Label labelPopup;
        Label labelPopup1Column;

        bool backgroundEnabled = true;
        /// <summary>
        /// Copy of product_group set in the constructor. UpdateFaultList uses it to find the
        /// product again by product_type.
        /// </summary>
        public string productGroup = "";

        private String product_group = "";
        bool fromRMA;
        /// <summary>
        /// Slot order is fixed: 0 Power, 1 HDD, 2 Oper, 3 LAN0, 4 LAN1, 5 PowerMax. This matches
        /// the tap positions in the popup switches and the ledPos values in VerifyFilter, so
        /// reordering it would make the filter check the wrong LED.
        /// </summary>
        RoundedFlashingBoxView[] flashingLeds = new RoundedFlashingBoxView[6];

        /// <summary>
        /// Pushes TroubleshootingSubStepsPage for the group carried by the tapped CustomBoxView. It
        /// does nothing when CheckIfAlreadyTapped reports true.
        /// </summary>
        public async void ExecuteTap(object sender, EventArgs args)
        {
            if (CheckIfAlreadyTapped())
            {
                return;
            }
            await Navigation.PushAsync(new TroubleshootingSubStepsPage(((CustomBoxView)sender).AssociatedGroup));
        }

        /// <summary>
        /// Cleared at the end of the first OnAppearing. The view sizing and the initial list build
        /// run only once, and later appearances only re-apply flashing.
        /// </summary>
        bool firstTimeAppearing = true;

        /// <summary>
        /// Clears this page's continueAnimations flag and FourLedsFilterPage's flag. OnAppearing
        /// sets both back to true.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            continueAnimations = false;
            FourLedsFilterPage.continueAnimations = false;
        }

        /// <summary>
        /// Builds the six panel LEDs, their labels and both popups, and wires every tap handler.
        /// The views are sized later, in OnAppearing, because layout heights are not known yet.
        /// </summary>
        public ELRecorderLedsFilterPage(String product_group, bool fromRMA=false)
        {
            InitializeComponent();
            // Setting SelectedItem to null raises ItemSelected again with a null item. The null
            // check stops that second event from looping, so rows never stay highlighted.
            DescriptionListView.ItemSelected += (sender, e) => {
                if (((ListView)sender).SelectedItem != null)
                {
                    ((ListView)sender).SelectedItem = null;
                }

            };
            // Clears the issue carried to WarrantyCheckPage, so a value from an earlier visit does
            // not survive until ListViewTapped sets a new one.
            WarrantyCheckPage.issueFromTroubleshooting = "";
            WarrantyCheckPage.issueCodeFromTroubleshooting = "";
            this.product_group = product_group;
            this.fromRMA = fromRMA;
            var tapGestureRecognizer_close = new TapGestureRecognizer();
            DisableBackgroundLayout.GestureRecognizers.Add(tapGestureRecognizer_close);
            // Tapping the dimmed background closes the two-column popup with false, so the LEDs
            // and both lists stay as they were.
            tapGestureRecognizer_close.Tapped += (sender, e) =>
            {
                ClosePopup(false);
            };

            var tapGestureRecognizer_close1Column = new TapGestureRecognizer();
            DisableBackgroundLayout1Column.GestureRecognizers.Add(tapGestureRecognizer_close1Column);
            // Same as the handler above, for the one-column popup.
            tapGestureRecognizer_close1Column.Tapped += (sender, e) =>
            {
                ClosePopup1Column(false);
            };

            productGroup = this.product_group;

            
            // Picks the first product whose product_type equals the group passed in; the ?. skips
            // null entries. Until the first OnAppearing replaces it with a filtered list, the
            // fault list shows every group of that product.
            var productsByType = App.troubleshootingHandler.products.Where((p) => p?.product_type == productGroup).First();

            if (productsByType != null)
            {
                LedsELRecorderTypeListView.ItemsSource = productsByType.groups;
                // ListViewTapped is attached here, only when a product was found.
                LedsELRecorderTypeListView.HasUnevenRows = true; LedsELRecorderTypeListView.ItemTapped += ListViewTapped;
            }
            // Clears the selection on a tap as well, so a description row never stays highlighted.
            DescriptionListView.ItemTapped += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };
            DescriptionListView.HasUnevenRows = true;

            // Each of the six panel LEDs starts with the OffBox colour. It is centred in its
            // AbsoluteLayout by proportional position at auto size, and stored in its fixed
            // flashingLeds slot. Height and width are set later, in OnAppearing.
            PowerBoxView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.OffBox,
                Opacity = 1
            };
            PowerLayout.Children.Add(PowerBoxView, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize),AbsoluteLayoutFlags.PositionProportional);
            flashingLeds[0]= PowerBoxView;
            HDDBoxView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.OffBox,
                Opacity = 1
            };
            HDDLayout.Children.Add(HDDBoxView, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            flashingLeds[1] = HDDBoxView;
            OperBoxView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.OffBox,
                Opacity = 1
            };
            OperLayout.Children.Add(OperBoxView, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            flashingLeds[2] = OperBoxView;
            LAN0BoxView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.OffBox,
                Opacity = 1
            };
            WANLayout.Children.Add(LAN0BoxView, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            flashingLeds[3] = LAN0BoxView;
            LAN1BoxView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.OffBox,
                Opacity = 1
            };
            LANLayout.Children.Add(LAN1BoxView, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            flashingLeds[4] = LAN1BoxView;
            PowerMaxBoxView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.OffBox,
                Opacity = 1
            };
            PowerMaxLayout.Children.Add(PowerMaxBoxView, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            flashingLeds[5] = PowerMaxBoxView;

            // Labels are scaled to 1.2 on tablets and 0.8 otherwise. The same factor is reused for
            // the two popup titles.
            var scale = DependencyService.Get<IDeviceInfoService>().IsTablet() ? 1.2 : 0.8;

            Label PowerLabel = new Label
            {
                Text = "Power",
                TextColor = Color.White,
                Scale = scale,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            PowerLabelLayout.Children.Add(PowerLabel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            Label HDDLabel = new Label
            {
                Text = "HDD",
                TextColor = Color.White,
                Scale = scale,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            HDDLabelLayout.Children.Add(HDDLabel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            Label OperLabel = new Label
            {
                Text = "Oper",
                TextColor = Color.White,
                Scale = scale,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            OperLabelLayout.Children.Add(OperLabel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            Label WANLabel = new Label
            {
                Text = "LAN0",
                TextColor = Color.White,
                Scale = scale,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            WANLabelLayout.Children.Add(WANLabel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            Label LANLabel = new Label
            {
                Text = "LAN1",
                TextColor = Color.White,
                Scale = scale,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            LANLabelLayout.Children.Add(LANLabel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            // The PowerMax LED is labelled with a single "!". VerifyFilter maps an LED string that
            // contains "!" to this slot (5).
            Label PowerMaxLabel = new Label
            {
                Text = "!",
                TextColor = Color.White,
                Scale = scale,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            PowerMaxLabelLayout.Children.Add(PowerMaxLabel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);

            // One recognizer is shared by all six tap areas. The sender's Position (0 to 5, in
            // flashingLeds order) tells the handler which LED was tapped, and it is stored in
            // PopupLayout.Position for the popup handlers to read later.
            var tapGestureRecognizerFourLeds = new TapGestureRecognizer();
            tapGestureRecognizerFourLeds.Tapped += (sender, e) =>
            {
                // The cast requires every tap area to be a LayoutBack4Leds. The two-column
                // selection handler switches on the value stored here.
                PopupLayout.Position = ((LayoutBack4Leds)sender).Position;

                // Resets the two-column red choices to red on every open, because case 2 below
                // recolours them orange. Without this reset, an earlier Oper opening would leave
                // them orange.
                PopupLedRedSolidView.SetFlashingStatus(RoundedFlashingBoxView.RedBox, RoundedFlashingBoxView.LedStatus.On);
                PopupLedRedFlashingView.SetFlashingStatus(RoundedFlashingBoxView.RedBox, RoundedFlashingBoxView.LedStatus.Flashing);

                // Positions 3 and 4 set this view to orange flashing in their own case, so the red
                // solid reset is skipped for them. Position 5 sets it to yellow later, overriding
                // this reset.
                if (PopupLayout.Position != 3 && PopupLayout.Position != 4)
                {
                    PopupLedRedSolidView1Column.SetFlashingStatus(RoundedFlashingBoxView.RedBox, RoundedFlashingBoxView.LedStatus.On);
                }
                // Every case except 2 sets this to true. So only Oper opens the two-column popup,
                // and all other positions open the one-column one.
                bool useOneColumn = false;
                switch (PopupLayout.Position)
                {
                    // Power offers one coloured choice, green solid. Row 3 gets a 25-star share
                    // and rows 4 and 5 collapse to zero height. The grid is six Power-row heights
                    // tall, so with a 40-unit PowerLayout it is 240 tall.
                    case 0:
                        labelPopup1Column.Text = "Power";
                        PopupLedGreenSolidLayout1Column.IsVisible = true;
                        PopupLedRedSolidLayout1Column.IsVisible = false;
                        PopupLedGreenFlashingLayout.IsVisible = false;
                        PopupLedGreenSolidOrFlashingView1Column.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.On);
                        useOneColumn = true;
                        PopupGrid1Column.HeightRequest = PowerLayout.Height * 6;
                        PopupGrid1Column.RowDefinitions.ElementAt(3).Height = new GridLength(25, GridUnitType.Star);
                        PopupGrid1Column.RowDefinitions.ElementAt(4).Height = new GridLength(0);
                        PopupGrid1Column.RowDefinitions.ElementAt(5).Height = new GridLength(0);
                        break;
                    case 1:
                        labelPopup1Column.Text = "HDD";
                        PopupLedRedSolidLayout1Column.IsVisible = true;
                        // For HDD the shared green view becomes green flashing. It is shown with
                        // the red solid choice and the red/green alternating choice, which gets
                        // red as its second colour.
                        PopupLedGreenSolidOrFlashingView1Column.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.Flashing);
                        PopupLedGreenSolidLayout1Column.IsVisible = true;
                        PopupLedRedGreenFlashingLayout1Column.IsVisible = true;
                        PopupLedRedGreenFlashingView1Column.IsVisible = true;
                        PopupLedRedGreenFlashingView1Column.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.Flashing, RoundedFlashingBoxView.RedBox);
                        useOneColumn = true;
                        // Three choice rows make HDD the tallest popup: nine Power-row heights,
                        // plus a small three-star row 6.
                        PopupGrid1Column.HeightRequest = PowerLayout.Height * 9;
                        PopupGrid1Column.RowDefinitions.ElementAt(3).Height = new GridLength(25, GridUnitType.Star);
                        PopupGrid1Column.RowDefinitions.ElementAt(4).Height = new GridLength(25, GridUnitType.Star);
                        PopupGrid1Column.RowDefinitions.ElementAt(5).Height = new GridLength(25, GridUnitType.Star);
                        PopupGrid1Column.RowDefinitions.ElementAt(6).Height = new GridLength(3, GridUnitType.Star);
                        break;
                    // Oper uses the two-column popup with only two choices shown. The red solid
                    // and red flashing views are recoloured orange, so the picked LED takes the
                    // orange colour.
                    case 2:
                        labelPopup.Text = "Oper";
                        PopupLedGreenFlashingLayout.IsVisible = false;
                        PopupLedBlueSolidLayout.IsVisible = false;
                        PopupLedBlueFlashingLayout.IsVisible = false;
                        PopupLedRedFlashingLayout.IsVisible = true;
                        PopupLedRedSolidLayout.IsVisible = true;
                        PopupLedRedSolidView.SetFlashingStatus(RoundedFlashingBoxView.OrangeBox, RoundedFlashingBoxView.LedStatus.On);
                        PopupLedRedFlashingView.SetFlashingStatus(RoundedFlashingBoxView.OrangeBox, RoundedFlashingBoxView.LedStatus.Flashing);
                        // Six by eight Oper-row heights, so with a 40-unit row it is 240 by 320.
                        // OnAppearing sized it nine rows high, and this overrides that for Oper.
                        PopupGrid.WidthRequest = OperLayout.Height * 6;
                        PopupGrid.HeightRequest = OperLayout.Height * 8;
                        PopupGrid.RowDefinitions.ElementAt(4).Height = new GridLength(0);
                        break;
                    // LAN0 and LAN1 share the same set-up: green flashing, and orange flashing in
                    // the red solid slot. The popup is seven rows high, with row 5 collapsed.
                    case 3:
                        labelPopup1Column.Text = "LAN0";
                        PopupLedGreenSolidLayout1Column.IsVisible = true;
                        PopupLedRedSolidLayout1Column.IsVisible = true;
                        PopupLedGreenFlashingLayout.IsVisible = false;
                        PopupLedRedGreenFlashingLayout1Column.IsVisible = false;
                        PopupLedGreenSolidOrFlashingView1Column.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.Flashing);
                        PopupLedRedSolidView1Column.SetFlashingStatus(RoundedFlashingBoxView.OrangeBox, RoundedFlashingBoxView.LedStatus.Flashing);
                        useOneColumn = true;
                        PopupGrid1Column.HeightRequest = PowerLayout.Height * 7;
                        PopupGrid1Column.RowDefinitions.ElementAt(3).Height = new GridLength(25, GridUnitType.Star);
                        PopupGrid1Column.RowDefinitions.ElementAt(4).Height = new GridLength(25, GridUnitType.Star);
                        PopupGrid1Column.RowDefinitions.ElementAt(5).Height = new GridLength(0);
                        break;
                    case 4:
                        labelPopup1Column.Text = "LAN1";
                        PopupLedGreenSolidLayout1Column.IsVisible = true;
                        PopupLedRedSolidLayout1Column.IsVisible = true;
                        PopupLedGreenFlashingLayout.IsVisible = false;
                        PopupLedRedGreenFlashingLayout1Column.IsVisible = false;
                        PopupLedGreenSolidOrFlashingView1Column.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.Flashing);
                        PopupLedRedSolidView1Column.SetFlashingStatus(RoundedFlashingBoxView.OrangeBox, RoundedFlashingBoxView.LedStatus.Flashing);
                        useOneColumn = true;
                        PopupGrid1Column.HeightRequest = PowerLayout.Height * 7;
                        PopupGrid1Column.RowDefinitions.ElementAt(3).Height = new GridLength(25, GridUnitType.Star);
                        PopupGrid1Column.RowDefinitions.ElementAt(4).Height = new GridLength(25, GridUnitType.Star);
                        PopupGrid1Column.RowDefinitions.ElementAt(5).Height = new GridLength(0);
                        break;
                    case 5:
                        // This title text is also the key the one-column tap handler compares
                        // against, so it must match the strings there exactly.
                        labelPopup1Column.Text = "Power Max";
                        PopupLedGreenSolidLayout1Column.IsVisible = false;
                        PopupLedRedSolidLayout1Column.IsVisible = true;
                        PopupLedGreenFlashingLayout.IsVisible = false;
                        PopupLedRedGreenFlashingLayout1Column.IsVisible = false;
                        // PowerMax reuses the red solid slot for yellow solid. The green row 3
                        // collapses so only row 4 keeps a 25-star share.
                        PopupLedRedSolidView1Column.SetFlashingStatus(RoundedFlashingBoxView.YellowBox, RoundedFlashingBoxView.LedStatus.On);
                        useOneColumn = true;
                        PopupGrid1Column.HeightRequest = PowerLayout.Height * 6;
                        PopupGrid1Column.RowDefinitions.ElementAt(3).Height = new GridLength(0);
                        PopupGrid1Column.RowDefinitions.ElementAt(4).Height = new GridLength(25, GridUnitType.Star);
                        PopupGrid1Column.RowDefinitions.ElementAt(5).Height = new GridLength(0);
                        break;
                }

                // Both branches show the chosen popup and its dimming layer at opacity 0 first.
                // They then fade in over 500 ms, the popup to full opacity and the background to
                // d/2, so at most 0.5. The animation names differ so the two popups do not cancel
                // each other's animation.
                if (!useOneColumn)
                {
                    PopupLayout.IsEnabled = true;
                    PopupLayout.IsVisible = true;
                    DisableBackgroundLayout.Opacity = 0;
                    DisableBackgroundLayout.IsVisible = true;
                    this.Animate("animation_close3",
                        d =>
                        {
                            DisableBackgroundLayout.Opacity = d/2;
                            PopupLayout.Opacity = d;
                        },
                        0,
                        1,
                        1,
                        500,
                        Easing.Linear, null, () => { return false; });
                }
                else
                {
                    PopupLayout1Column.IsEnabled = true;
                    PopupLayout1Column.IsVisible = true;
                    DisableBackgroundLayout1Column.Opacity = 0;
                    DisableBackgroundLayout1Column.IsVisible = true;
                    this.Animate("animation_close4",
                        d =>
                        {
                            DisableBackgroundLayout1Column.Opacity = d/2;
                            PopupLayout1Column.Opacity = d;
                        },
                        0,
                        1,
                        1,
                        500,
                        Easing.Linear, null, () => { return false; });
                }
            };
            // The six tap areas share one recognizer instance, which is why the handler reads the
            // position from its sender.
            PowerTapLayout.GestureRecognizers.Add(tapGestureRecognizerFourLeds);
            HDDTapLayout.GestureRecognizers.Add(tapGestureRecognizerFourLeds);
            OperTapLayout.GestureRecognizers.Add(tapGestureRecognizerFourLeds);
            WANTapLayout.GestureRecognizers.Add(tapGestureRecognizerFourLeds);
            LANTapLayout.GestureRecognizers.Add(tapGestureRecognizerFourLeds);
            PowerMaxTapLayout.GestureRecognizers.Add(tapGestureRecognizerFourLeds);

            var PopupLedTapGestureRecognizer = new TapGestureRecognizer();
            // Handles a choice in the two-column popup. The chosen view's own colour and status
            // are copied to the panel LED at the position stored when the popup opened.
            PopupLedTapGestureRecognizer.Tapped += (sender, e) =>
            {
                var status = ((RoundedFlashingBoxView)sender).flashingStatus;
                var statusColor = ((RoundedFlashingBoxView)sender).Color;
                switch (PopupLayout.Position)
                {
                    case 0:
                        PowerBoxView.SetFlashingStatus(statusColor, status);
                        break;
                    case 1:
                        HDDBoxView.SetFlashingStatus(statusColor, status);
                        break;
                    case 2:
                        OperBoxView.SetFlashingStatus(statusColor, status);
                        break;
                    case 3:
                        LAN0BoxView.SetFlashingStatus(statusColor, status);
                        break;
                    case 4:
                        LAN1BoxView.SetFlashingStatus(statusColor, status);
                        break;
                    case 5:
                        PowerMaxBoxView.SetFlashingStatus(statusColor, status);
                        break;
                }
                // Passing true makes ClosePopup rebuild the description and fault lists for the
                // new LED state.
                ClosePopup(true);
            };

            var PopupLed1ColumnTapGestureRecognizer = new TapGestureRecognizer();
            // Handles a choice in the one-column popup. The target LED is picked by the popup's
            // title text, not by PopupLayout.Position.
            PopupLed1ColumnTapGestureRecognizer.Tapped += (sender, e) =>
            {
                var status = ((RoundedFlashingBoxView)sender).flashingStatus;
                var statusColor = ((RoundedFlashingBoxView)sender).Color;
                // Each choice view sits in an AbsoluteLayout inside PopupGrid1Column. A sender
                // that is not two levels below that grid changes no LED, but the popup still
                // closes.
                if (((VisualElement)sender)?.Parent?.Parent == PopupGrid1Column)
                {
                    if (labelPopup1Column.Text == "HDD")
                    {
                        // Reading Color and flashingStatus alone would drop the alternate red. So
                        // the red/green choice re-applies green flashing with red as its second
                        // colour.
                        if (sender == PopupLedRedGreenFlashingView1Column)
                        {
                            HDDBoxView.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.Flashing, RoundedFlashingBoxView.RedBox);
                        } else
                        {
                            HDDBoxView.SetFlashingStatus(statusColor, status);
                        }
                    } else if (labelPopup1Column.Text == "Power")
                    {
                        PowerBoxView.SetFlashingStatus(statusColor, status);
                    } else if (labelPopup1Column.Text == "LAN0")
                    {
                        LAN0BoxView.SetFlashingStatus(statusColor, status);
                    } else if (labelPopup1Column.Text == "LAN1")
                    {
                        LAN1BoxView.SetFlashingStatus(statusColor, status);
                    } else if (labelPopup1Column.Text == "Power Max")
                    {
                        PowerMaxBoxView.SetFlashingStatus(statusColor, status);
                    }
                }
                // Closes the popup with list updates, even when the guard above changed nothing.
                ClosePopup1Column(true);
            };

            // The two-column choice views start in their base colours. All of them share
            // PopupLedTapGestureRecognizer, so tapping any of them copies its colour and state to
            // the selected LED.
            PopupLedBlackView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.OffBox,
                Opacity = 1
            };
            PopupLedBlackLayout.Children.Add(PopupLedBlackView, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedBlackView.GestureRecognizers.Add(PopupLedTapGestureRecognizer);
            PopupLedGreenSolidView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.GreenBox,
                Opacity = 1
            };
            PopupLedGreenSolidLayout.Children.Add(PopupLedGreenSolidView, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedGreenSolidView.GestureRecognizers.Add(PopupLedTapGestureRecognizer);
            PopupLedGreenFlashingView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.GreenBox,
                Opacity = 1
            };
            PopupLedGreenFlashingLayout.Children.Add(PopupLedGreenFlashingView, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedGreenFlashingView.GestureRecognizers.Add(PopupLedTapGestureRecognizer);
            PopupLedBlueSolidView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.BlueBox,
                Opacity = 1
            };
            PopupLedBlueSolidLayout.Children.Add(PopupLedBlueSolidView, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedBlueSolidView.GestureRecognizers.Add(PopupLedTapGestureRecognizer);
            PopupLedBlueFlashingView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.BlueBox,
                Opacity = 1
            };
            PopupLedBlueFlashingLayout.Children.Add(PopupLedBlueFlashingView, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedBlueFlashingView.GestureRecognizers.Add(PopupLedTapGestureRecognizer);
            PopupLedRedSolidView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.RedBox,
                Opacity = 1
            };
            PopupLedRedSolidLayout.Children.Add(PopupLedRedSolidView, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedRedSolidView.GestureRecognizers.Add(PopupLedTapGestureRecognizer);
            PopupLedRedFlashingView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.RedBox,
                Opacity = 1
            };
            PopupLedRedFlashingLayout.Children.Add(PopupLedRedFlashingView, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedRedFlashingView.GestureRecognizers.Add(PopupLedTapGestureRecognizer);


            // The one-column choice views are wired to PopupLed1ColumnTapGestureRecognizer
            // instead. Their colours and states are set again each time the popup opens.
            PopupLedBlackView1Column = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.OffBox,
                Opacity = 1
            };
            PopupLedBlackLayout1Column.Children.Add(PopupLedBlackView1Column, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedBlackView1Column.GestureRecognizers.Add(PopupLed1ColumnTapGestureRecognizer);
            PopupLedGreenSolidOrFlashingView1Column = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.GreenBox,
                Opacity = 1
            };
            PopupLedGreenSolidLayout1Column.Children.Add(PopupLedGreenSolidOrFlashingView1Column, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedGreenSolidOrFlashingView1Column.GestureRecognizers.Add(PopupLed1ColumnTapGestureRecognizer);
            PopupLedRedGreenFlashingView1Column = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.GreenBox,
                Opacity = 1
            };
            PopupLedRedGreenFlashingLayout1Column.Children.Add(PopupLedRedGreenFlashingView1Column, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedRedGreenFlashingView1Column.GestureRecognizers.Add(PopupLed1ColumnTapGestureRecognizer);
            PopupLedRedSolidView1Column = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.RedBox,
                Opacity = 1
            };
            PopupLedRedSolidLayout1Column.Children.Add(PopupLedRedSolidView1Column, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedRedSolidView1Column.GestureRecognizers.Add(PopupLed1ColumnTapGestureRecognizer);

            
            // The two title labels start empty. They are kept in fields so the tap handler can set
            // the LED name each time a popup opens.
            Label PopupLabel = new Label
            {
                Text = "",
                TextColor = Color.White,
                Scale = scale,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            labelPopup = PopupLabel;
            TitlePopupLabelLayout.Children.Add(PopupLabel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            Label PopupLabel1Column = new Label
            {
                Text = "",
                TextColor = Color.White,
                Scale = scale,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // labelPopup1Column.Text is read back by the one-column tap handler to decide which
            // LED to change.
            labelPopup1Column = PopupLabel1Column;
            TitlePopupLabelLayout1Column.Children.Add(PopupLabel1Column, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
        }

        /// <summary>
        /// Returns true when any LED string of the product selected by element.leds_pos matches the
        /// current panel state in leds. It returns false when no string matches or no index is
        /// selected. A group that lists several strings is therefore kept if any one of them holds,
        /// not all of them.
        /// </summary>
        public bool VerifyFilter(MainXMLHandler.Product product, MainXMLHandler.Group element, RoundedFlashingBoxView[] leds)
        {
            var count = 0;
            // count is captured and incremented once per item as ToArray enumerates product.leds,
            // so it works as the item's index. For example, with leds_pos {0, 2}, only the first
            // and third strings of product.leds are kept.
            var positions = product.leds.Where(led => element.leds_pos.Contains(count++)).ToArray();
            var result = false;
            foreach (var pos in positions)
            {
                // "AllLedsOff" matches only when none of the six LEDs has a status other than Off.
                // In that case the method returns at once. Otherwise the loop goes on to the next
                // string.
                if (pos == "AllLedsOff")
                {
                    if (leds.Where((led) => led.flashingStatus != RoundedFlashingBoxView.LedStatus.Off).ToArray().Length == 0)
                    {
                        return true;
                    }
                }
                else
                {
                    // The LED slot is found by substring, in the order HDD, Operation, LAN0, LAN1,
                    // "!". A string naming none of these falls back to slot 0, Power.
                    var ledPos = 0;
                    if (pos.Contains("HDD"))
                    {
                        ledPos = 1;

                    }
                    else if (pos.Contains("Operation"))
                    {
                        ledPos = 2;
                    }
                    else if (pos.Contains("LAN0"))
                    {
                        ledPos = 3;
                    }
                    else if (pos.Contains("LAN1"))
                    {
                        ledPos = 4;
                    } else if (pos.Contains("!"))
                    {
                        ledPos = 5;
                    }
                    // Only the first colour word found in the string is tested, in the order
                    // Green, Blue, Red, Orange, Yellow. For example, "HDD Green Flashing" needs
                    // HDD's Color to be GreenBox.
                    var correctColor = false;

                    if (pos.Contains("Green") && leds[ledPos].Color == RoundedFlashingBoxView.GreenBox)
                    {
                        correctColor = true;
                    }
                    else if (pos.Contains("Blue") && leds[ledPos].Color == RoundedFlashingBoxView.BlueBox)
                    {
                        correctColor = true;
                    }
                    else if (pos.Contains("Red") && leds[ledPos].Color == RoundedFlashingBoxView.RedBox)
                    {
                        correctColor = true;
                    }
                    else if (pos.Contains("Orange") && leds[ledPos].Color == RoundedFlashingBoxView.OrangeBox)
                    {
                        correctColor = true;
                    }
                    else if (pos.Contains("Yellow") && leds[ledPos].Color == RoundedFlashingBoxView.YellowBox)
                    {
                        correctColor = true;
                    }
                    if (correctColor)
                    {

                        // After the colour matches, "Flashing" needs status Flashing and "Solid"
                        // needs status On. A string with neither word never matches. Continuing
                        // from the example, the string matches only if HDD is also flashing, and
                        // then result becomes true.
                        if (pos.Contains("Flashing"))
                        {
                            if (leds[ledPos].flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                            {
                                result = true;
                            }
                        }
                        else if (pos.Contains("Solid"))
                        {
                            if (leds[ledPos].flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                            {
                                result = true;
                            }
                        }
                    }
                }

            }

            return result;
        }


        /// <summary>
        /// Replaces the fault list with the current product's groups that pass VerifyFilter for the
        /// six panel LEDs.
        /// </summary>
        public void UpdateFaultList()
        {
            var product = App.troubleshootingHandler.products.Where((p) => p.product_type == productGroup).First();

            if (product != null)
            {

                
                // Where returns the same Group objects that the product holds. So the notFirst and
                // notLast flags set below stay on those shared objects after this call.
                MainXMLHandler.Group[] newGroups = product.groups.Where((element) => VerifyFilter(product, element, this.flashingLeds)).ToArray();
                // Every kept group is first marked as neither first nor last. Then the ends are
                // cleared: for groups A, B, C, A gets notFirst 0, C gets notLast 0, and B keeps 1
                // for both. A single group gets 0 for both.
                foreach (MainXMLHandler.Group group in newGroups)
                {
                    group.notLast = 1;
                    group.notFirst = 1;
                }
                // The length check keeps First() and Last() from running on an empty array.
                if (newGroups.Length > 0)
                {
                    newGroups.First().notFirst = 0;
                    newGroups.Last().notLast = 0;
                }

                SetFaultList(newGroups);
            }
        }
        /// <summary>
        /// Sends the user to the steps page for the tapped group. Before that it stores the group's
        /// title and operation_code for WarrantyCheckPage.
        /// </summary>
        public async void ListViewTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;

            // backgroundEnabled lets only one tap navigate. It is set false before anything else
            // and only OnAppearing sets it back to true, including when CheckIfAlreadyTapped stops
            // the push.
            if (backgroundEnabled)
            {
                backgroundEnabled = false;

                WarrantyCheckPage.issueFromTroubleshooting = ((MainXMLHandler.Group)e.Item).title;
                WarrantyCheckPage.issueCodeFromTroubleshooting = ((MainXMLHandler.Group)e.Item).operation_code;
                if (CheckIfAlreadyTapped())
                {
                    return;
                }
                // The cast requires every row to be a MainXMLHandler.Group, which holds for both
                // the constructor's list and SetFaultList's.
                await Navigation.PushAsync(new TroubleshootingStepsPage(product_group, (MainXMLHandler.Group)e.Item, fromRMA) { steps_main_product_group = main_product_group });
            }
        }

        /// <summary>
        /// An empty array is accepted and simply empties the list. The scroll indicator is forced
        /// visible on each update.
        /// </summary>
        public void SetFaultList(MainXMLHandler.Group[] groups)
        {
            LedsELRecorderTypeListView.ItemsSource = groups;
            LedsELRecorderTypeListView.VerticalIndicator = ScrollBarVisibility.Always;
        }

        /// <summary>
        /// Fades the two-column popup out over 500 ms. When updateLists is true it also rebuilds
        /// both lists. That rebuild runs right away, not after the fade, because Animate returns
        /// before the animation ends.
        /// </summary>
        public void ClosePopup(bool updateLists = true)
        {
            // Starts the dimming layer at 0.5, the value the fade's d/2 gives at d = 1, so the
            // layer does not jump when the fade starts.
            DisableBackgroundLayout.Opacity = 0.5;
            this.Animate("animation_close",
                    d =>
                    {
                        this.DisableBackgroundLayout.Opacity = d/2;
                        this.PopupLayout.Opacity = d;
                    },
                    1,
                    0,
                    1,
                    500,
                    Easing.Linear, null,
                    () =>
                    {
                        PopupLayout.IsEnabled = false;
                        PopupLayout.IsVisible = false;
                        DisableBackgroundLayout.IsVisible = false;
                        return false;
                    });
            if (updateLists)
            {

                UpdateDescriptionList();

                UpdateFaultList();
            }
        }
        /// <summary>
        /// One-column twin of ClosePopup. It has its own animation name and fades and hides
        /// PopupLayout1Column and its dimming layer.
        /// </summary>
        public void ClosePopup1Column(bool updateLists = true)
        {
            DisableBackgroundLayout1Column.Opacity = 0.5;
            this.Animate("animation_close1",
                    d =>
                    {
                        this.DisableBackgroundLayout1Column.Opacity = d/2;
                        this.PopupLayout1Column.Opacity = d;
                    },
                    1,
                    0,
                    1,
                    500,
                    Easing.Linear, null,
                    () =>
                    {
                        PopupLayout1Column.IsEnabled = false;
                        PopupLayout1Column.IsVisible = false;
                        DisableBackgroundLayout1Column.IsVisible = false;
                        return false;
                    });
            if (updateLists)
            {

                UpdateDescriptionList();

                UpdateFaultList();
            }
        }


        /// <summary>
        /// Turns the shared animation flags back on and records this page as
        /// MainTroubleshootingPage.currentPage. It also re-allows row navigation. The one-time
        /// sizing, or the restart of flashing, depends on firstTimeAppearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            continueAnimations = true;
            FourLedsFilterPage.continueAnimations = true;
            MainTroubleshootingPage.currentPage = this;
            backgroundEnabled = true;
            DescriptionListView.VerticalIndicator = ScrollBarVisibility.Always;
            LedsELRecorderTypeListView.VerticalIndicator = ScrollBarVisibility.Always;

            // Sizing waits until here because a Xamarin.Forms element's Height is -1 before
            // layout. Each panel LED becomes a square as tall as its row, is switched Off, and has
            // CurrentBoxWidth set to the height truncated to an int.
            if (firstTimeAppearing)
            {
                PowerBoxView.HeightRequest = PowerLayout.Height;
                PowerBoxView.CurrentBoxWidth = (int)PowerLayout.Height;
                PowerBoxView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);


                PowerBoxView.WidthRequest = PowerLayout.Height;

                HDDBoxView.HeightRequest = HDDLayout.Height;
                HDDBoxView.CurrentBoxWidth = (int)HDDLayout.Height;
                HDDBoxView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);

                HDDBoxView.WidthRequest = HDDLayout.Height;

                OperBoxView.HeightRequest = OperLayout.Height;
                OperBoxView.CurrentBoxWidth = (int)OperLayout.Height;
                OperBoxView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);

                OperBoxView.WidthRequest = OperLayout.Height;

                // LAN0, LAN1 and PowerMax all take PowerLayout's height rather than their own
                // row's.
                LAN0BoxView.HeightRequest = PowerLayout.Height;
                LAN0BoxView.CurrentBoxWidth = (int)PowerLayout.Height;
                LAN0BoxView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);

                LAN0BoxView.WidthRequest = PowerLayout.Height;
                LAN1BoxView.HeightRequest = PowerLayout.Height;
                LAN1BoxView.CurrentBoxWidth = (int)PowerLayout.Height;
                LAN1BoxView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);

                LAN1BoxView.WidthRequest = PowerLayout.Height;

                PowerMaxBoxView.HeightRequest = PowerLayout.Height;
                PowerMaxBoxView.CurrentBoxWidth = (int)PowerLayout.Height;
                PowerMaxBoxView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);

                PowerMaxBoxView.WidthRequest = PowerLayout.Height;

                // The two-column popup grid starts at six by nine Oper-row heights. Opening the
                // popup for Oper later changes the height to eight.
                PopupGrid.WidthRequest = OperLayout.Height * 6;

                PopupGrid.HeightRequest = OperLayout.Height * 9;

                // Choice views are 1.5 times the Power-row height. With a 40-unit row each is 60
                // square, the two-column popup is 240 wide and the one-column grid is 160 by 280.
                var popupSize = PowerLayout.Height * 1.5;

                PopupLedBlackView.HeightRequest = popupSize;
                PopupLedBlackView.CurrentBoxWidth = (int)popupSize;
                PopupLedBlackView.CurrentBoxColor = PopupLedBlackView.Color;
                PopupLedBlackView.WidthRequest = popupSize;
                PopupLedBlackView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);

                PopupGrid1Column.WidthRequest = PowerLayout.Height * 4;
                PopupGrid1Column.HeightRequest = PowerLayout.Height * 7;

                PopupLedBlackView1Column.HeightRequest = popupSize;
                PopupLedBlackView1Column.CurrentBoxWidth = (int)popupSize;
                // Every choice view gets the same size. CurrentBoxColor is copied from a view's
                // base colour before its initial state is applied.
                PopupLedBlackView1Column.CurrentBoxColor = PopupLedBlackView.Color;
                PopupLedBlackView1Column.WidthRequest = popupSize;
                PopupLedBlackView1Column.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);

                PopupLedGreenSolidView.HeightRequest = popupSize;
                PopupLedGreenSolidView.CurrentBoxWidth = (int)popupSize;
                PopupLedGreenSolidView.CurrentBoxColor = PopupLedGreenSolidView.Color;
                PopupLedGreenSolidView.WidthRequest = popupSize;
                PopupLedGreenSolidView.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.On);

                PopupLedGreenSolidOrFlashingView1Column.HeightRequest = popupSize;
                PopupLedGreenSolidOrFlashingView1Column.CurrentBoxWidth = (int)popupSize;
                PopupLedGreenSolidOrFlashingView1Column.CurrentBoxColor = PopupLedGreenSolidView.Color;
                PopupLedGreenSolidOrFlashingView1Column.WidthRequest = popupSize;
                PopupLedGreenSolidOrFlashingView1Column.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.On);


                PopupLedRedGreenFlashingView1Column.HeightRequest = popupSize;
                PopupLedRedGreenFlashingView1Column.CurrentBoxWidth = (int)popupSize;
                PopupLedRedGreenFlashingView1Column.CurrentBoxColor = PopupLedGreenSolidView.Color;
                PopupLedRedGreenFlashingView1Column.WidthRequest = popupSize;
                // The red/green choice starts green flashing with red as its second colour. This
                // is the same state the HDD case and the HDD tap re-apply.
                PopupLedRedGreenFlashingView1Column.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.Flashing, RoundedFlashingBoxView.RedBox);



                PopupLedGreenFlashingView.HeightRequest = popupSize;
                PopupLedGreenFlashingView.CurrentBoxWidth = (int)popupSize;
                PopupLedGreenFlashingView.CurrentBoxColor = PopupLedGreenFlashingView.Color;
                PopupLedGreenFlashingView.WidthRequest = popupSize;
                PopupLedGreenFlashingView.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.Flashing);

                PopupLedBlueSolidView.HeightRequest = popupSize;
                PopupLedBlueSolidView.CurrentBoxWidth = (int)popupSize;
                PopupLedBlueSolidView.CurrentBoxColor = PopupLedBlueSolidView.Color;
                PopupLedBlueSolidView.WidthRequest = popupSize;
                PopupLedBlueSolidView.SetFlashingStatus(RoundedFlashingBoxView.BlueBox, RoundedFlashingBoxView.LedStatus.On);

                PopupLedBlueFlashingView.HeightRequest = popupSize;
                PopupLedBlueFlashingView.CurrentBoxWidth = (int)popupSize;
                PopupLedBlueFlashingView.CurrentBoxColor = PopupLedBlueFlashingView.Color;
                PopupLedBlueFlashingView.WidthRequest = popupSize;
                PopupLedBlueFlashingView.SetFlashingStatus(RoundedFlashingBoxView.BlueBox, RoundedFlashingBoxView.LedStatus.Flashing);

                PopupLedRedSolidView.HeightRequest = popupSize;
                PopupLedRedSolidView.CurrentBoxWidth = (int)popupSize;
                PopupLedRedSolidView.CurrentBoxColor = PopupLedRedSolidView.Color;
                PopupLedRedSolidView.WidthRequest = popupSize;
                PopupLedRedSolidView.SetFlashingStatus(RoundedFlashingBoxView.RedBox, RoundedFlashingBoxView.LedStatus.On);

                PopupLedRedSolidView1Column.HeightRequest = popupSize;
                PopupLedRedSolidView1Column.CurrentBoxWidth = (int)popupSize;
                PopupLedRedSolidView1Column.CurrentBoxColor = PopupLedRedSolidView.Color;
                PopupLedRedSolidView1Column.WidthRequest = popupSize;
                PopupLedRedSolidView1Column.SetFlashingStatus(RoundedFlashingBoxView.RedBox, RoundedFlashingBoxView.LedStatus.On);


                PopupLedRedFlashingView.HeightRequest = popupSize;
                PopupLedRedFlashingView.CurrentBoxWidth = (int)popupSize;
                PopupLedRedFlashingView.CurrentBoxColor = PopupLedRedFlashingView.Color;
                PopupLedRedFlashingView.WidthRequest = popupSize;
                PopupLedRedFlashingView.SetFlashingStatus(RoundedFlashingBoxView.RedBox, RoundedFlashingBoxView.LedStatus.Flashing);

                PopupLayout.WidthRequest = popupSize*4;

                // With every LED just set Off, this first build shows the all-off description and
                // keeps only groups whose LED strings include "AllLedsOff".
                UpdateDescriptionList();
                UpdateFaultList();
                firstTimeAppearing = false;
            } 
            else
            {
                // On later appearances each view that is still flashing gets its own colour and
                // Flashing state re-applied. This pairs with continueAnimations being set back to
                // true above. Views that are On or Off are left as they are.
                if(PowerBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    PowerBoxView.SetFlashingStatus(PowerBoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
                }
                if (HDDBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    HDDBoxView.SetFlashingStatus(HDDBoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
                }
                if (OperBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    OperBoxView.SetFlashingStatus(OperBoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
                }
                if (LAN0BoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    LAN0BoxView.SetFlashingStatus(LAN0BoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
                }
                if (LAN1BoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    LAN1BoxView.SetFlashingStatus(LAN1BoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
                }
                if (PowerMaxBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    PowerMaxBoxView.SetFlashingStatus(PowerMaxBoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
                }


                // Only these three two-column choice views are re-applied. Their states never
                // change after the first sizing.
                if (PopupLedGreenFlashingView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    PopupLedGreenFlashingView.SetFlashingStatus(PopupLedGreenFlashingView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
                }
                if (PopupLedBlueFlashingView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    PopupLedBlueFlashingView.SetFlashingStatus(PopupLedBlueFlashingView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
                }
                if (PopupLedRedFlashingView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    PopupLedRedFlashingView.SetFlashingStatus(PopupLedRedFlashingView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
                }
            }
        }

        /// <summary>
        /// Builds the description list from the six panel LEDs, one entry for each recognised
        /// colour and state. When every LED is Off, it adds only the single all-off entry.
        /// </summary>
        public void UpdateDescriptionList() {

            List<LedDescriptionClass> Filters = new List<LedDescriptionClass>();

            // The same all-off test as VerifyFilter's "AllLedsOff" case, so the all-off
            // description and the all-off fault groups appear together.
            if (this.flashingLeds.Where((led) => led.flashingStatus != RoundedFlashingBoxView.LedStatus.Off).ToArray().Length == 0)
            {
                Filters.Add(new LedDescriptionClass()
                {
                    title = "All LEDs - Off",
                    description = "System Powered Down"
                });
            } else
            {
                // Power has one description, for green solid. Any other Power state adds nothing
                // here.
                if(PowerBoxView.Color == RoundedFlashingBoxView.GreenBox && PowerBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                {
                    Filters.Add(new LedDescriptionClass()
                    {
                        title = "Power LED - Green Solid",
                        description = "The recorder is powered on"
                    });
                }

                if(HDDBoxView.flashingStatus != RoundedFlashingBoxView.LedStatus.Off)
                {
                    // A set alternate colour is checked before Color, so the red/green alternating
                    // choice is described even though its main colour is green.
                    if(HDDBoxView.alternateLedColor != null)
                    {
                        Filters.Add(new LedDescriptionClass()
                        {
                            title = "Hardware Disk Drive LED - Red/Green Flashing",
                            description = "The HDD is performing data recovery."
                        });
                    } else if(HDDBoxView.Color == RoundedFlashingBoxView.GreenBox)
                    {
                        // Green HDD is described only when it is flashing. Solid green HDD adds
                        // nothing.
                        if(HDDBoxView.flashingStatus != RoundedFlashingBoxView.LedStatus.On)
                        {
                            if (HDDBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                            {
                                Filters.Add(new LedDescriptionClass()
                                {
                                    title = "Hardware Disk Drive LED - Green Flashing",
                                    description = "The HDD is currently reading/writing data"
                                });
                            }
                        }
                    } else if(HDDBoxView.Color == RoundedFlashingBoxView.RedBox)
                    {
                        if(HDDBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                        {
                            Filters.Add(new LedDescriptionClass()
                            {
                                title = "Hardware Disk Drive LED - Red Solid",
                                description = "An HDD error occurred. Use the Command Client and/or Smart Deploy software to review the health alert and determine a possible resolution"
                            });
                        }
                    }
                }

                if(OperBoxView.flashingStatus != RoundedFlashingBoxView.LedStatus.Off)
                {
                    if(OperBoxView.Color == RoundedFlashingBoxView.GreenBox)
                    {
                        if(OperBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                        {
                            Filters.Add(new LedDescriptionClass()
                            {
                                title = "Operational LED - Green Solid",
                                description = "The software in the unit is operating correctly, and the unit is powered and running"
                            });
                        }
                    } else if(OperBoxView.Color == RoundedFlashingBoxView.RedBox || OperBoxView.Color == RoundedFlashingBoxView.OrangeBox)
                    {
                        if(OperBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                        {
                            Filters.Add(new LedDescriptionClass()
                            {
                                title = "Operational LED - Orange Solid",
                                description = "An error has been detected. Use Smart Deploy or Command Client software application to review the health alert and determine a possible resolution"
                            });
                        } else if(OperBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                        {
                            Filters.Add(new LedDescriptionClass()
                            {
                                title = "Operational LED - Orange Flashing",
                                description = "The unit is starting up and software is loading"
                            });

                        }
                    }
                }

                // One combined entry covers both LAN LEDs being Off. Otherwise the LAN0 colour
                // chain below and the separate LAN1 check each add their own flashing entry.
                if(LAN0BoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Off && LAN1BoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Off)
                {
                    Filters.Add(new LedDescriptionClass()
                    {
                        title = "LAN0/LAN1 LED - Off",
                        description = "The system is starting up or network connection is not established"
                    });
                } else if(LAN0BoxView.Color == RoundedFlashingBoxView.RedBox || LAN0BoxView.Color == RoundedFlashingBoxView.OrangeBox)
                {
                    if(LAN0BoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                    {
                        Filters.Add(new LedDescriptionClass()
                        {
                            title = "LAN0 LED - Orange Flashing",
                            description = "Network speed is 1000 Mbps"
                        });
                    }
                } else if(LAN0BoxView.Color == RoundedFlashingBoxView.GreenBox)
                {
                    if(LAN0BoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                    {
                        Filters.Add(new LedDescriptionClass()
                        {
                            title = "LAN0 LED - Green Flashing",
                            description = "Network speed is 10/100 Mbps"
                        });
                    }
                }

                if (LAN1BoxView.flashingStatus != RoundedFlashingBoxView.LedStatus.Off)
                {
                    if (LAN1BoxView.Color == RoundedFlashingBoxView.GreenBox)
                    {
                        if (LAN1BoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                        {
                            Filters.Add(new LedDescriptionClass()
                            {
                                title = "LAN1 LED - Green Flashing",
                                description = "Network speed is 10/100 Mbps"
                            });
                        }
                    }
                    else if (LAN1BoxView.Color == RoundedFlashingBoxView.OrangeBox || LAN1BoxView.Color == RoundedFlashingBoxView.RedBox)
                    {
                        if (LAN1BoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                        {
                            Filters.Add(new LedDescriptionClass()
                            {
                                title = "LAN1 LED - Orange Flashing",
                                description = "Network speed is 1000 Mbps"
                            });
                        }
                    }
                }

                if(PowerMaxBoxView.flashingStatus != RoundedFlashingBoxView.LedStatus.Off)
                {
                    // Red or yellow solid both give the yellow entry. The popup sets PowerMax to
                    // yellow solid.
                    if(PowerMaxBoxView.Color == RoundedFlashingBoxView.RedBox || PowerMaxBoxView.Color == RoundedFlashingBoxView.YellowBox)
                    {
                        if(PowerMaxBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                        {
                            Filters.Add(new LedDescriptionClass()
                            {
                                title = "Power Max LED - Yellow Solid",
                                description = "This LED lights up as warning when there are 10 watts left to reach the power budget of the PoE switch"
                            });
                        }
                    }
                }
            }


            // Only the first and last entries have their flags cleared here, as in
            // UpdateFaultList. The count check keeps First() and Last() off an empty list.
            if (Filters.Count > 0)
            {

                Filters.First().notFirst = 0;
                Filters.Last().notLast = 0;
            }

            // Assigning a new list replaces the rows each time, rather than changing the list that
            // was shown before.
            DescriptionListView.ItemsSource = Filters;


            DescriptionListView.VerticalIndicator = ScrollBarVisibility.Always;


        }
    }
}
