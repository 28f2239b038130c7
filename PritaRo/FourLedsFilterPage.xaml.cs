/*
 * Simulates a front panel of five status LEDs (Unit, Oper, Rec, Exp, Wifi) that the user sets one
 * by one, then shows text for the chosen states and the fault groups that match them. The
 * constructor builds the panel LEDs and two popups of fixed-state sample LEDs, and wires every
 * tap. Tapping a panel LED records its slot in PopupLayout.Position and opens one of the popups.
 * Tapping a sample copies its colour and status onto the panel LED, and closing the popup calls
 * UpdateDescriptionList and UpdateFaultList. UpdateFaultList keeps the product's groups that
 * VerifyFilter accepts against flashingLeds. Sizes come from layout heights, so the first
 * OnAppearing sizes the views and fills both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    public partial class FourLedsFilterPage : CustomContentPage
    {
        /// <summary>
        /// Public and static, so one flag is shared by every instance and by any other class that
        /// reads it. This page only writes it: true in OnAppearing and false in OnDisappearing.
        /// </summary>
        public static bool continueAnimations = true;

        /// <summary>
        /// Nothing in this file writes this field besides its initializer. ListViewTapped passes
        /// its value on as steps_main_product_group, so a caller must set it before a fault is
        /// tapped for anything but the empty string to reach the next page.
        /// </summary>
        public string main_product_group = "";
        /// <summary>
        /// The five panel LEDs the user edits. Their Color and flashingStatus are the live state
        /// that both lists are built from. Each one is also stored in flashingLeds by the
        /// constructor.
        /// </summary>
        RoundedFlashingBoxView UnitBoxView;
        RoundedFlashingBoxView OperBoxView;
        RoundedFlashingBoxView RecBoxView;
        RoundedFlashingBoxView ExpBoxView;
        RoundedFlashingBoxView WifiBoxView;
        /// <summary>
        /// Sample LEDs for the two-column popup. Each is created with a base colour, and
        /// OnAppearing gives it a fixed status. A tap copies that pair onto the panel LED chosen by
        /// PopupLayout.Position.
        /// </summary>
        RoundedFlashingBoxView PopupLedBlackView;
        RoundedFlashingBoxView PopupLedGreenSolidView;
        RoundedFlashingBoxView PopupLedGreenFlashingView;
        RoundedFlashingBoxView PopupLedBlueSolidView;
        RoundedFlashingBoxView PopupLedBlueFlashingView;
        RoundedFlashingBoxView PopupLedRedSolidView;
        RoundedFlashingBoxView PopupLedRedFlashingView;
        /// <summary>
        /// Samples for the one-column popup, which only edits Rec or Wifi. They use a separate tap
        /// recognizer whose handler picks the target LED from the popup title rather than from a
        /// position.
        /// </summary>
        RoundedFlashingBoxView PopupLedBlackView1Column;
        RoundedFlashingBoxView PopupLedGreenSolidView1Column;
        RoundedFlashingBoxView PopupLedBlueSolidView1Column;
        RoundedFlashingBoxView PopupLedRedSolidView1Column;
        RoundedFlashingBoxView PopupLedRedFlashingView1Column;
        /// <summary>
        /// Titles of the two popups, set by the open handler for each position. The one-column
        /// handler also reads labelPopup1Column.Text: the value "Wifi" is one half of the test that
        /// sends a choice to the Wifi LED instead of Rec.
        /// </summary>
        Label labelPopup;
        Label labelPopup1Column;
        /// <summary>
        /// Guard for ListViewTapped. It starts true, the first accepted fault tap sets it false,
        /// and only OnAppearing sets it true again. Taps in between do nothing.
        /// </summary>
        bool backgroundEnabled = true;
        /// <summary>
        /// Public copy of product_group as it stands after the constructor's rename.
        /// UpdateFaultList and the constructor's lookup match products on this value.
        /// </summary>
        public string productGroup = "";
        /// <summary>
        /// Set by the constructor, possibly rewritten from the selected model. The substring tests
        /// in the popup handler and in UpdateDescriptionList read it lower-cased, and
        /// ListViewTapped passes it to the steps page.
        /// </summary>
        string product_group = "";
        /// <summary>
        /// Passed through unchanged to TroubleshootingStepsPage. This page does not otherwise use
        /// it.
        /// </summary>
        bool fromRMA;
        /// <summary>
        /// Decides two things: whether layout column 5 is widened in the constructor, and whether
        /// UpdateDescriptionList adds Wifi entries. The Wifi LED stays in flashingLeds either way,
        /// so VerifyFilter and the all-off test always take it into account.
        /// </summary>
        bool supportWifiStatus = false;
        /// <summary>
        /// Index order is Unit 0, Oper 1, Rec 2, Exp 3, Wifi 4. VerifyFilter relies on this order
        /// when it maps an LED name to a slot, so keep the two in step.
        /// </summary>
        RoundedFlashingBoxView[] flashingLeds = new RoundedFlashingBoxView[5];
        /// <summary>
        /// Makes OnAppearing size and reset the views only on its first run. Later runs only
        /// restart flashing views.
        /// </summary>
        bool firstTimeAppearing = true;

        /// <summary>
        /// Pushes the sub-steps page for the group carried by the tapped CustomBoxView. No handler
        /// is attached to it here, so anything that calls it must pass a CustomBoxView as the
        /// sender.
        /// </summary>
        public async void ExecuteTap(object sender, EventArgs args)
        {
            CustomBoxView view = sender as CustomBoxView;
            
            // Returns early, with no navigation, when CheckIfAlreadyTapped reports true.
            if (CheckIfAlreadyTapped())
            {
                return;
            }
            await Navigation.PushAsync(new TroubleshootingSubStepsPage(view.AssociatedGroup));
        }

        /// <summary>
        /// Calls base first and then clears the shared flag, so other code that reads
        /// continueAnimations sees false while this page is off screen.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The flag is static, so it is shared by every instance of this page. OnAppearing sets
            // it back to true.
            continueAnimations = false;
        }
        /// <summary>
        /// The parameter has the same name as the field. That is why later steps write
        /// this.product_group, and why the tap lambdas read this.product_group: the plain name in
        /// this constructor would give the raw argument, before the model-based rename.
        /// </summary>
        public FourLedsFilterPage(string product_group, bool fromRMA = false, bool supportWifiStatus = false)
        {
            // Must run first, because every named element used below (lists, layouts, grids,
            // popups) is created by the XAML load.
            InitializeComponent();

            // Setting SelectedItem to null raises ItemSelected again, with a null item. The null
            // check makes that second event do nothing, which stops an endless loop and keeps rows
            // from staying highlighted.
            this.DescriptionListView.ItemSelected += (sender, e) => {
                if (((ListView)sender).SelectedItem != null)
                {
                    ((ListView)sender).SelectedItem = null;
                }
            };
            // These fields are cleared on entry, so an issue from an earlier visit is not carried
            // over. ListViewTapped fills them from the chosen fault.
            WarrantyCheckPage.issueFromTroubleshooting = "";
            WarrantyCheckPage.issueCodeFromTroubleshooting = "";
            // Stores the raw argument. The check just below may replace it with the selected model
            // name, and productGroup is copied from the final value.
            this.product_group = product_group;
            this.fromRMA = fromRMA;
            this.supportWifiStatus = supportWifiStatus;
            // Any "RideSafe Series..." group is renamed to the selected model plus " Series". For
            // example, model "XT" gives "XT Series". Only when the model is not empty.
            if (this.product_group.StartsWith("RideSafe Series") && App.SelectedProductType.model != "")
            {
                this.product_group = App.SelectedProductType.model + " Series";
            }
            if (supportWifiStatus)
            {
                // Column 5 gets a star width only when Wifi is supported. Otherwise it keeps the
                // width set in the layout.
                LedLayout.ColumnDefinitions.ElementAt(5).Width = new GridLength(24, GridUnitType.Star);
            }


            // Dismiss handler for the two-column popup's dimmed background.
            // DisableBackgroundLayout is shown only while that popup is open, so this tap can only
            // happen then.
            var tapGestureRecognizerClosePopup = new TapGestureRecognizer();
            DisableBackgroundLayout.GestureRecognizers.Add(tapGestureRecognizerClosePopup);
            tapGestureRecognizerClosePopup.Tapped += (sender, e) =>
            {
                // A tap on the dimmed background only dismisses the popup. No LED changed, so the
                // lists are not rebuilt.
                ClosePopup(updateLists: false);
            };

            // Same dismiss behaviour for the one-column popup, which has its own background layer
            // and its own close method.
            var tapGestureRecognizerClosePopup1Column = new TapGestureRecognizer();
            DisableBackgroundLayout1Column.GestureRecognizers.Add(tapGestureRecognizerClosePopup1Column);
            tapGestureRecognizerClosePopup1Column.Tapped += (sender, e) =>
            {
                ClosePopup1Column(updateLists: false);
            };

            // The lookup below and UpdateFaultList use the name after the RideSafe rewrite.
            productGroup = this.product_group;
            // An exact, case-sensitive match on product_type. If several products share the name,
            // FirstOrDefault takes the first one, and UpdateFaultList repeats the same lookup, so
            // both use the same product.
            var product = App.troubleshootingHandler.products.Where(p => p.product_type == productGroup).FirstOrDefault();

            // With no matching product the fault list stays empty, and taps on it are not wired.
            if (product != null)
            {
                // The list first shows every group unfiltered. The first OnAppearing calls
                // UpdateFaultList, which replaces this with the groups that match the all-off
                // panel.
                Leds8000TypeListView.ItemsSource = product.groups;
                Leds8000TypeListView.HasUnevenRows = true;
                // ListViewTapped is attached only here. When no product matches, no fault row can
                // navigate anywhere.
                Leds8000TypeListView.ItemTapped += ListViewTapped;
            }

            // Description rows are for information only. A tap just clears the selection and does
            // not navigate.
            DescriptionListView.ItemTapped += (sender, e) => {
                ((ListView)sender).SelectedItem = null;
            };
            DescriptionListView.HasUnevenRows = true;

            // Created Off at default size. The real size depends on UnitLayout.Height, which is
            // only known after layout, so OnAppearing sets HeightRequest, WidthRequest and
            // CurrentBoxWidth later.
            UnitBoxView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.OffBox,
                Opacity = 1,
            };
            // Proportional position .5, .5 with AutoSize centres the view in its AbsoluteLayout
            // cell at the size it requests. The same placement is used for every LED and label in
            // this constructor.
            UnitLayout.Children.Add(UnitBoxView, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            // Slot 0. UpdateFaultList passes this array to VerifyFilter, so changing a slot here
            // changes which LED a fault entry is tested against.
            flashingLeds[0] = UnitBoxView;

            OperBoxView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.OffBox,
                Opacity = 1,
            };
            OperLayout.Children.Add(OperBoxView, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            flashingLeds[1] = OperBoxView;
            RecBoxView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.OffBox,
                Opacity = 1,
            };
            RecLayout.Children.Add(RecBoxView, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            flashingLeds[2] = RecBoxView;
            ExpBoxView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.OffBox,
                Opacity = 1,
            };
            ExpLayout.Children.Add(ExpBoxView, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            flashingLeds[3] = ExpBoxView;
            // Of the panel LEDs, only the Wifi one is created with type set. Everything else is
            // set up the same way as the other four.
            WifiBoxView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.OffBox,
                Opacity = 1,
                type = "Wifi"
            };
            WifiLayout.Children.Add(WifiBoxView, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            // Last slot, index 4. The array has exactly five slots, and all five are filled here,
            // so later code can read flashingLeds without null checks.
            flashingLeds[4] = WifiBoxView;
            // Labels are scaled, not resized: 1.2 on tablets, 0.8 on phones.
            double fontSize = DependencyService.Get<IDeviceInfoService>().IsTablet() ? 1.2 : 0.8;
            // Each panel label uses the same settings: white, left-aligned, scaled,
            // tail-truncated. Changing the look means editing all five labels and the two popup
            // titles made near the end of this constructor.
            Label labelUnit = new Label { Text = "Unit", TextColor = Color.White, Scale = fontSize, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
            UnitLabelLayout.Children.Add(labelUnit, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            Label labelOper = new Label { Text = "Oper", TextColor = Color.White, Scale = fontSize, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
            OperLabelLayout.Children.Add(labelOper, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            Label labelRec = new Label { Text = "Rec", TextColor = Color.White, Scale = fontSize, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
            RecLabelLayout.Children.Add(labelRec, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            Label labelExp = new Label { Text = "Exp", TextColor = Color.White, Scale = fontSize, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
            ExpLabelLayout.Children.Add(labelExp, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            Label labelWifi = new Label { Text = "Wifi", TextColor = Color.White, Scale = fontSize, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
            WifiLabelLayout.Children.Add(labelWifi, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);

            //add action for leds
            var tapGestureRecognizerOpenPopup = new TapGestureRecognizer();
            // One handler is shared by all five tap layouts. The sender must be a LayoutBack4Leds,
            // because its Position is read to tell the LEDs apart.
            tapGestureRecognizerOpenPopup.Tapped += (sender, e) =>
            {
                // Position identifies the tapped LED (0 to 4, same order as flashingLeds). It is
                // stored on PopupLayout so the 2-column handler knows which LED to update after a
                // choice.
                PopupLayout.Position = ((LayoutBack4Leds)sender).Position;
                // Rec on RideSafe XT uses the 2-column popup. Rec on other lines and Wifi use the
                // 1-column one. Everything else uses the 2-column popup.
                bool popup1Column = false;
                // Each case sets the popup title and which samples are visible for that LED. Most
                // cases also fix popup1Column. Cases 2 and 4 change PopupGrid1Column's height and
                // rows, which OnAppearing set to 4 × 7 unit heights at first.
                switch (PopupLayout.Position)
                {
                    // Unit always uses the two-column popup with blue flashing shown. Red flashing
                    // is shown only when the lower-cased name contains the longer substring, and
                    // the other samples keep their current visibility.
                    case 0:
                        labelPopup.Text = "Unit";
                        PopupLedBlueFlashingView.IsVisible = true;
                        // Names are compared in lower case by substring. "x-series ipx" also
                        // contains "x-series", so the IPX test must come before the plain X-Series
                        // test wherever both are used.
                        if (this.product_group.ToLower().Contains("x-series ipx"))
                        {
                            PopupLedRedFlashingView.IsVisible = true;
                        }
                        else
                        {
                            PopupLedRedFlashingView.IsVisible = false;
                        }
                        break;
                    // Oper always hides red flashing. Blue flashing depends on the two name tests.
                    // Green flashing is hidden only by the longer-substring test, and case 1 never
                    // sets it back on.
                    case 1:
                        labelPopup.Text = "Oper";
                        PopupLedRedFlashingView.IsVisible = false;
                        // The popup LED views are shared by all positions. Each case sets the
                        // visibility it needs, but a flag a case leaves untouched keeps whatever
                        // the last opened position set.
                        if (this.product_group.ToLower().Contains("ridesafe xt") || this.product_group.ToLower().Contains("x-series"))
                        {
                            PopupLedBlueFlashingView.IsVisible = true;
                            if (this.product_group.ToLower().Contains("x-series ipx"))
                            {
                                PopupLedGreenFlashingView.IsVisible = false;
                            }
                        }
                        else
                        {
                            PopupLedBlueFlashingView.IsVisible = false;
                        }
                        break;
                    // Rec follows the name. One line stays in the two-column popup with red and
                    // blue flashing shown. Every other line switches to the one-column popup,
                    // where red solid is shown, red flashing is hidden, and the rows and height
                    // are chosen per line.
                    case 2:
                        labelPopup.Text = "Rec";
                        if (this.product_group.ToLower().Contains("ridesafe xt"))
                        {
                            PopupLedRedSolidLayout1Column.IsVisible = false;
                            PopupLedRedFlashingView.IsVisible = true;
                            PopupLedBlueFlashingView.IsVisible = true;
                        }
                        else
                        {
                            labelPopup1Column.Text = "Rec";
                            PopupLedRedSolidLayout1Column.IsVisible = true;
                            PopupLedRedFlashingLayout1Column.IsVisible = false;
                            // Makes the code after the switch open PopupLayout1Column instead of
                            // PopupLayout. labelPopup1Column was already set to "Rec" just above,
                            // which the one-column handler relies on to target RecBoxView.
                            popup1Column = true;
                            if (this.product_group.ToLower().Contains("x-series"))
                            {
                                PopupLedBlueSolidLayout1Column.IsVisible = true;
                                // Grid height is a multiple of the Unit LED height. For example,
                                // 20 × 9 gives 180. Rows 4 to 7 hold the optional rows; a height
                                // of 0 hides a row, and star heights share out the space that is
                                // left.
                                PopupGrid1Column.HeightRequest = UnitLayout.Height * 9;
                                PopupGrid1Column.RowDefinitions.ElementAt(4).Height = new GridLength(25, GridUnitType.Star);
                                PopupGrid1Column.RowDefinitions.ElementAt(5).Height = new GridLength(25, GridUnitType.Star);
                                // For X-Series only row 6 is hidden. For RideSafe (below) row 4 is
                                // hidden. For other lines both are hidden and the grid is shorter
                                // (× 7).
                                PopupGrid1Column.RowDefinitions.ElementAt(6).Height = new GridLength(0);
                                PopupGrid1Column.RowDefinitions.ElementAt(7).Height = new GridLength(3, GridUnitType.Star);
                            }
                            else
                            {
                                PopupLedBlueSolidLayout1Column.IsVisible = false;
                                if (this.product_group.ToLower().Contains("ridesafe"))
                                {
                                    PopupLedRedFlashingLayout1Column.IsVisible = true;
                                    PopupGrid1Column.HeightRequest = UnitLayout.Height * 9;
                                    PopupGrid1Column.RowDefinitions.ElementAt(4).Height = new GridLength(0);
                                    PopupGrid1Column.RowDefinitions.ElementAt(5).Height = new GridLength(25, GridUnitType.Star);
                                    PopupGrid1Column.RowDefinitions.ElementAt(6).Height = new GridLength(25, GridUnitType.Star);
                                    PopupGrid1Column.RowDefinitions.ElementAt(7).Height = new GridLength(3, GridUnitType.Star);
                                }
                                else
                                {
                                    PopupGrid1Column.HeightRequest = UnitLayout.Height * 7;
                                    PopupGrid1Column.RowDefinitions.ElementAt(4).Height = new GridLength(0);
                                    PopupGrid1Column.RowDefinitions.ElementAt(5).Height = new GridLength(25, GridUnitType.Star);
                                    PopupGrid1Column.RowDefinitions.ElementAt(6).Height = new GridLength(0);
                                    PopupGrid1Column.RowDefinitions.ElementAt(7).Height = new GridLength(3, GridUnitType.Star);
                                }

                            }
                        }
                        break;
                    // Exp always uses the two-column popup with green and blue flashing shown and
                    // red flashing hidden. Red solid and the solid samples are not touched here.
                    case 3:
                        labelPopup.Text = "Exp";
                        PopupLedGreenFlashingView.IsVisible = true;
                        PopupLedRedFlashingView.IsVisible = false;
                        PopupLedBlueFlashingView.IsVisible = true;
                        break;
                    // Wifi always uses the one-column popup. Setting the title to "Wifi" is what
                    // lets the one-column handler send the choice to WifiBoxView rather than
                    // RecBoxView.
                    case 4:
                        labelPopup1Column.Text = "Wifi";
                        PopupLedRedSolidLayout1Column.IsVisible = false;
                        PopupLedBlueSolidLayout1Column.IsVisible = false;
                        popup1Column = true;
                        // Wifi hides rows 4 to 6 and leaves row 7 as the last layout set it. Its
                        // height is × 6, for example 120 for a 20-unit LED.
                        PopupGrid1Column.HeightRequest = UnitLayout.Height * 6;
                        PopupGrid1Column.RowDefinitions.ElementAt(4).Height = new GridLength(0);
                        PopupGrid1Column.RowDefinitions.ElementAt(5).Height = new GridLength(0);
                        PopupGrid1Column.RowDefinitions.ElementAt(6).Height = new GridLength(0);
                        break;
                    default:
                        break;
                }
                // popup1Column is still false for positions 0, 1 and 3, for Rec on the line that
                // keeps the two-column popup, and for any other position.
                if (!popup1Column)
                {
                    // Enabled and made visible before the fade, so the popup can be tapped while
                    // it fades in. The background starts at opacity 0 to avoid a flash at full
                    // opacity before the first frame.
                    PopupLayout.IsEnabled = true;
                    PopupLayout.IsVisible = true;
                    DisableBackgroundLayout.Opacity = 0;
                    DisableBackgroundLayout.IsVisible = true;
                    // Arguments are start 0, end 1, a 1 ms frame interval and a 500 ms length. For
                    // example, at d = 0.6 the background is at 0.3 and the popup at 0.6.
                    this.Animate("animation_close3", d =>
                    {
                        // d runs from 0 to 1, so the dimmed background ends at 0.5 opacity while
                        // the popup fades fully in.
                        DisableBackgroundLayout.Opacity = d / 2; //0.5 of opacity in the end
                        PopupLayout.Opacity = d;
                    }, 0, 1, 1, 500, Easing.Linear, repeat: () =>
                    {
                        // Returning false runs the 500 ms fade only once.
                        return false;
                    });
                }
                else
                {
                    // Mirrors the two-column branch on the one-column layers. The two popups use
                    // separate layouts and backgrounds, so only one of them is shown per tap.
                    PopupLayout1Column.IsEnabled = true;
                    PopupLayout1Column.IsVisible = true;
                    DisableBackgroundLayout1Column.Opacity = 0;
                    DisableBackgroundLayout1Column.IsVisible = true;
                    // Same 500 ms fade as the two-column popup, under its own animation name.
                    this.Animate("animation_close4", d =>
                    {
                        DisableBackgroundLayout1Column.Opacity = d / 2;
                        PopupLayout1Column.Opacity = d;
                    }, 0, 1, 1, 500, Easing.Linear, repeat: () =>
                    {
                        return false;
                    });
                }

            };
            // The same recognizer instance is added to all five tap layouts. Only the sender's
            // Position tells the taps apart.
            UnitTapLayout.GestureRecognizers.Add(tapGestureRecognizerOpenPopup);
            OperTapLayout.GestureRecognizers.Add(tapGestureRecognizerOpenPopup);
            RecTapLayout.GestureRecognizers.Add(tapGestureRecognizerOpenPopup);
            ExpTapLayout.GestureRecognizers.Add(tapGestureRecognizerOpenPopup);
            WifiTapLayout.GestureRecognizers.Add(tapGestureRecognizerOpenPopup);

            // Shared by the seven two-column samples. The sender is always a
            // RoundedFlashingBoxView, because only those views get this recognizer below.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) =>
            {
                // The popup LED tapped carries the colour and status to copy, because each popup
                // view was given its own fixed state in OnAppearing.
                RoundedFlashingBoxView.LedStatus newLedStatus = ((RoundedFlashingBoxView)sender).flashingStatus;
                // Only Color and flashingStatus are copied. The panel LED keeps its own size and
                // width, set in OnAppearing.
                Color newLedColor = ((RoundedFlashingBoxView)sender).Color;
                // The position is whatever the last open tap stored. A position outside 0 to 4
                // updates nothing, but the popup still closes and the lists are rebuilt.
                switch (PopupLayout.Position)
                {
                    case 0:
                        UnitBoxView.SetFlashingStatus(newLedColor, newLedStatus);
                        break;
                    case 1:
                        OperBoxView.SetFlashingStatus(newLedColor, newLedStatus);
                        break;
                    case 2:
                        RecBoxView.SetFlashingStatus(newLedColor, newLedStatus);
                        break;
                    case 3:
                        ExpBoxView.SetFlashingStatus(newLedColor, newLedStatus);
                        break;
                    case 4:
                        WifiBoxView.SetFlashingStatus(newLedColor, newLedStatus);
                        break;
                    default:
                        break;
                }
                // Closing with the default updateLists true rebuilds both lists from the new LED
                // state.
                ClosePopup();
            };
            var tapGestureRecognizerPopup1Column = new TapGestureRecognizer();
            // Handles taps on the one-column samples. It never reads PopupLayout.Position and
            // chooses between Wifi and Rec only.
            tapGestureRecognizerPopup1Column.Tapped += (sender, e) =>
            {
                // The target LED takes the same colour and status pair that the tapped sample was
                // given in OnAppearing.
                RoundedFlashingBoxView.LedStatus newLedStatus = ((RoundedFlashingBoxView)sender).flashingStatus;
                Color newLedColor = ((RoundedFlashingBoxView)sender).Color;
                //only script in this app with parent depth higher than 1 level, because network options layout are inside a sublayout
                if (((RoundedFlashingBoxView)sender)?.Parent?.Parent == PopupGrid1Column && labelPopup1Column.Text == "Wifi")
                {
                    // Reached only when the tapped view's grandparent is PopupGrid1Column and the
                    // title reads "Wifi". If either test fails, or the view has no parent or
                    // grandparent (the ?. gives null), the else branch updates Rec instead.
                    WifiBoxView.SetFlashingStatus(newLedColor, newLedStatus);
                }
                else
                {
                    RecBoxView.SetFlashingStatus(newLedColor, newLedStatus);
                }
                // The default updateLists true makes the close step rebuild both lists from the
                // new LED state, just as the two-column handler does.
                ClosePopup1Column();
            };

            // The "off" sample. Copying its OffBox colour and Off status makes the panel LED count
            // as off in VerifyFilter, in the all-off test and in the description branches.
            PopupLedBlackView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.OffBox,
                Opacity = 1,
            };
            PopupLedBlackLayout.Children.Add(PopupLedBlackView, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            // Every two-column sample gets the same recognizer, so the handler above must tell
            // them apart by the sender alone.
            PopupLedBlackView.GestureRecognizers.Add(tapGestureRecognizer);

            // The solid and flashing samples of one colour start the same. OnAppearing tells them
            // apart by giving LedStatus.On to the solid one and LedStatus.Flashing to the flashing
            // one.
            PopupLedGreenSolidView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.GreenBox,
                Opacity = 1,
            };
            PopupLedGreenSolidLayout.Children.Add(PopupLedGreenSolidView, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedGreenSolidView.GestureRecognizers.Add(tapGestureRecognizer);

            // The flashing green sample. Cases 1 and 3 of the open handler are the only code that
            // changes its visibility.
            PopupLedGreenFlashingView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.GreenBox,
                Opacity = 1,
            };
            PopupLedGreenFlashingLayout.Children.Add(PopupLedGreenFlashingView, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedGreenFlashingView.GestureRecognizers.Add(tapGestureRecognizer);

            // Solid blue sample. No case of the open handler changes its visibility, so it keeps
            // whatever visibility the layout gives it.
            PopupLedBlueSolidView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.BlueBox,
                Opacity = 1,
            };
            PopupLedBlueSolidLayout.Children.Add(PopupLedBlueSolidView, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedBlueSolidView.GestureRecognizers.Add(tapGestureRecognizer);

            // Flashing blue sample. Cases 0 to 3 of the open handler set its visibility.
            PopupLedBlueFlashingView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.BlueBox,
                Opacity = 1,
            };
            PopupLedBlueFlashingLayout.Children.Add(PopupLedBlueFlashingView, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedBlueFlashingView.GestureRecognizers.Add(tapGestureRecognizer);

            // Solid red sample of the two-column popup. The open handler never changes its
            // visibility.
            PopupLedRedSolidView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.RedBox,
                Opacity = 1,
            };
            PopupLedRedSolidLayout.Children.Add(PopupLedRedSolidView, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedRedSolidView.GestureRecognizers.Add(tapGestureRecognizer);

            // Flashing red sample. Cases 0, 1, 2 and 3 all set its visibility, so it follows the
            // last LED opened.
            PopupLedRedFlashingView = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.RedBox,
                Opacity = 1,
            };
            PopupLedRedFlashingLayout.Children.Add(PopupLedRedFlashingView, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedRedFlashingView.GestureRecognizers.Add(tapGestureRecognizer);

            //-------------------popup with 1 column only

            PopupLedBlackView1Column = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.OffBox,
                Opacity = 1,
            };
            // The one-column samples are separate view instances from the two-column ones, but
            // they are given the same base colours and statuses in OnAppearing.
            PopupLedBlackLayout1Column.Children.Add(PopupLedBlackView1Column, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            // Wired to the one-column handler, so a tap on it can only change Rec or Wifi.
            PopupLedBlackView1Column.GestureRecognizers.Add(tapGestureRecognizerPopup1Column);

            PopupLedGreenSolidView1Column = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.GreenBox,
                Opacity = 1,
            };
            PopupLedGreenSolidLayout1Column.Children.Add(PopupLedGreenSolidView1Column, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedGreenSolidView1Column.GestureRecognizers.Add(tapGestureRecognizerPopup1Column);

            PopupLedBlueSolidView1Column = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.BlueBox,
                Opacity = 1,
            };
            PopupLedBlueSolidLayout1Column.Children.Add(PopupLedBlueSolidView1Column, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedBlueSolidView1Column.GestureRecognizers.Add(tapGestureRecognizerPopup1Column);

            // The open handler shows or hides this sample through its layout,
            // PopupLedRedSolidLayout1Column, not through the view itself.
            PopupLedRedSolidView1Column = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.RedBox,
                Opacity = 1,
            };
            PopupLedRedSolidLayout1Column.Children.Add(PopupLedRedSolidView1Column, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedRedSolidView1Column.GestureRecognizers.Add(tapGestureRecognizerPopup1Column);

            // Its layout, PopupLedRedFlashingLayout1Column, is hidden for Rec on most lines and
            // shown again only on the path that tests for "ridesafe" without the longer name.
            PopupLedRedFlashingView1Column = new RoundedFlashingBoxView
            {
                Color = RoundedFlashingBoxView.RedBox,
                Opacity = 1,
            };
            PopupLedRedFlashingLayout1Column.Children.Add(PopupLedRedFlashingView1Column, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            PopupLedRedFlashingView1Column.GestureRecognizers.Add(tapGestureRecognizerPopup1Column);

            // The tap handlers read these fields, assigned here before any tap can happen.
            labelPopup = new Label { Text = "Unit", TextColor = Color.White, Scale = fontSize, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
            // The popup title label goes into its own layout at the same centred position used for
            // the panel labels.
            TitlePopupLabelLayout.Children.Add(labelPopup, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            // The field was already assigned by the line that created the label, so it refers to
            // the label added to TitlePopupLabelLayout.
            this.labelPopup = labelPopup;
            // Starts as "Rec". Cases 2 and 4 of the open handler overwrite it before the
            // one-column popup is shown.
            labelPopup1Column = new Label { Text = "Rec", TextColor = Color.White, Scale = fontSize, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
            TitlePopupLabelLayout1Column.Children.Add(labelPopup1Column, new Rectangle(.5, .5, AbsoluteLayout.AutoSize,
                             AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            // After this, both title fields point at the labels on screen, which the open handler
            // and the one-column handler read.
            this.labelPopup1Column = labelPopup1Column;
        }

        /// <summary>
        /// Decides whether a fault group fits the current panel. Each product.leds entry picked by
        /// element.leds_pos is either "AllLedsOff" or a name made of LED, colour and state words,
        /// tested against one slot of leds. For example, an entry containing "Rec", "Blue" and
        /// "Flashing" matches when leds[2] is BlueBox and Flashing. The leds array must have at
        /// least five entries in the flashingLeds order.
        /// </summary>
        public bool VerifyFilter(MainXMLHandler.Product product, MainXMLHandler.Group element, RoundedFlashingBoxView[] leds)
        {
            // Counts every element that Where looks at, not only those it keeps, so it gives each
            // entry's position in product.leds.
            int count = 0;
            // The counter is captured by the lambda and goes up once per element, so it holds each
            // entry's position in product.leds. For example, leds {"A","B","C"} with leds_pos
            // {0,2} gives {"A","C"}. ToArray runs the query exactly once, so the counter is not
            // shared across runs.
            string[] ledsInvolved = product.leds.Where(led => element.leds_pos.Contains(count++)).ToArray();
            // Set to true by any matching entry and never set back to false. So once an entry has
            // matched, later entries that fail cannot undo it.
            bool hasAtLeastOneLed = false;
            // Entries are tested in product.leds order. An "AllLedsOff" entry that passes returns
            // at once, whatever the remaining entries contain.
            foreach (string mainInfo in ledsInvolved)
            {
                // "AllLedsOff" matches only when all five LEDs, Wifi included, are Off. Otherwise
                // it adds nothing, and the loop goes on to the other entries.
                if (mainInfo == "AllLedsOff")
                {
                    //return true if all leds are off, otherwise return false by default
                    if (leds.Where(led => led.flashingStatus != RoundedFlashingBoxView.LedStatus.Off).ToArray().Length == 0)
                    {
                        // Returns true even when other entries in the same group would not match
                        // the panel.
                        return true;
                    }
                }
                else
                {
                    // A name that matches none of the words below falls back to index 0, the Unit
                    // LED.
                    int ledIndex = 0;
                    // The checks run in this order and the first match wins. A name holding both
                    // "Operation" and "Rec" maps to Oper.
                    if (mainInfo.Contains("Operation"))
                    {
                        // Slot 1, the Oper LED. A name that matches none of these words falls back
                        // to index 0, as the existing comment notes.
                        ledIndex = 1;
                    }
                    else if (mainInfo.Contains("Rec"))
                    {
                        ledIndex = 2;
                    }
                    else if (mainInfo.Contains("Export"))
                    {
                        ledIndex = 3;
                    }
                    else if (mainInfo.Contains("Wifi"))
                    {
                        ledIndex = 4;
                    }
                    // For the entry to count, the colour must match the word in the name. An entry
                    // naming "Green" fails on an LED whose colour is BlueBox, even if its status
                    // matches.
                    bool hasColorInLeds = false;
                    // The colour must match the word in the name exactly. A name with no colour
                    // word never matches, whatever the LED shows.
                    if (mainInfo.Contains("Green") && leds[ledIndex].Color == RoundedFlashingBoxView.GreenBox)
                    {
                        // When a name holds more than one colour word, only the first of Green,
                        // Blue, Red is tested. If that test fails, the next one is tried against
                        // the same LED.
                        hasColorInLeds = true;
                    }
                    else if (mainInfo.Contains("Blue") && leds[ledIndex].Color == RoundedFlashingBoxView.BlueBox)
                    {
                        hasColorInLeds = true;
                    }
                    else if (mainInfo.Contains("Red") && leds[ledIndex].Color == RoundedFlashingBoxView.RedBox)
                    {
                        hasColorInLeds = true;
                    }
                    if (hasColorInLeds)
                    {
                        // If a name has neither "Flashing" nor "Solid", the colour alone is not
                        // enough, and the entry never matches.
                        if (mainInfo.Contains("Flashing"))
                        {
                            // "Flashing" is tested before "Solid", so a name containing both is
                            // only checked for LedStatus.Flashing.
                            if (leds[ledIndex].flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                            {
                                hasAtLeastOneLed = true;
                            }
                        }
                        else if (mainInfo.Contains("Solid"))
                        {
                            if (leds[ledIndex].flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                            {
                                hasAtLeastOneLed = true;
                            }
                        }
                    }
                }

            }
            // The group passes if any one of its LEDs matches (OR, not AND). A group with an empty
            // leds_pos never passes.
            return hasAtLeastOneLed;
        }

        /// <summary>
        /// Rebuilds the fault list from the current flashingLeds. When no product matches
        /// productGroup, it returns without changing the list, which keeps whatever ItemsSource it
        /// had.
        /// </summary>
        public void UpdateFaultList()
        {
            // Repeats the lookup from the constructor each time, so a change to productGroup or to
            // the product list after construction is picked up here.
            var product = App.troubleshootingHandler.products.Where(p => p.product_type == productGroup).FirstOrDefault();
            if (product != null)
            {
                // Filtering uses the live state of the five on-screen LEDs in flashingLeds, not
                // the popup LEDs.
                MainXMLHandler.Group[] validGroups = product.groups.Where(element =>VerifyFilter(product, element, flashingLeds)).ToArray();

                // The Group objects are shared with product.groups and keep flags from earlier
                // filters. So every flag is reset to 1 first, then only the new first and last
                // rows are set to 0.
                foreach (MainXMLHandler.Group group in validGroups)
                {
                    // Resets both flags on each group that matched. Groups that are filtered out
                    // keep old values, but they are not in the list this call shows.
                    group.notLast = 1;
                    group.notFirst = 1;
                }
                // With no match the list is set to an empty array, and no flags are touched.
                if (validGroups.Length > 0)
                {
                    // For example, three matches A, B, C end with A.notFirst 0, C.notLast 0 and
                    // everything else 1. A single match gets both flags set to 0.
                    validGroups.First().notFirst = 0;
                    validGroups.Last().notLast = 0;
                }
                // The array keeps product.groups order, because Where and ToArray do not reorder.
                SetFaultList(validGroups);
            }

        }

        /// <summary>
        /// The order matters: clear the selection, check the guard, store the fault's text, then
        /// check for a repeat tap before pushing. The WarrantyCheckPage fields are written even
        /// when CheckIfAlreadyTapped stops the push.
        /// </summary>
        public async void ListViewTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // This blocks a second navigation from repeated taps. OnAppearing sets it back to true
            // when the page is shown again.
            if (backgroundEnabled == false)
            {
                return;
            }
            // Set before the await, so a second tap that arrives while PushAsync is running is
            // turned away by the check above.
            backgroundEnabled = false;
            // The chosen fault's title and code are stored before navigating, for
            // WarrantyCheckPage to pick up.
            WarrantyCheckPage.issueFromTroubleshooting = ((MainXMLHandler.Group)e.Item).title;
            // The item is cast to MainXMLHandler.Group, which is the type of every ItemsSource
            // this list gets in this file.
            WarrantyCheckPage.issueCodeFromTroubleshooting = ((MainXMLHandler.Group)e.Item).operation_code;
            // If this returns true, backgroundEnabled stays false, and fault taps are ignored
            // until OnAppearing runs again.
            if (CheckIfAlreadyTapped())
            {
                return;
            }
            // Passes the field product_group, so the steps page gets the name after the
            // constructor's rename. The object initializer sets steps_main_product_group after the
            // constructor of TroubleshootingStepsPage has run.
            await Navigation.PushAsync(new TroubleshootingStepsPage(product_group, (MainXMLHandler.Group)e.Item, fromRMA) { steps_main_product_group = main_product_group });
        }

        /// <summary>
        /// Swaps in the filtered array. An empty array gives an empty list, not the unfiltered
        /// groups.
        /// </summary>
        public void SetFaultList(MainXMLHandler.Group[] groups)
        {
            // Set again with each new source, the same way OnAppearing sets it.
            Leds8000TypeListView.ItemsSource = groups;
            Leds8000TypeListView.VerticalIndicator = ScrollBarVisibility.Always;
        }

        /// <summary>
        /// Fades the two-column popup from 1 to 0 over 500 ms. During that time the background goes
        /// from 0.5 to 0, and the layers are hidden only when the repeat callback runs.
        /// </summary>
        public void ClosePopup(bool updateLists = true)
        {
            // Set before the animation starts, so the fade does not jump if the background opacity
            // was changed elsewhere.
            DisableBackgroundLayout.Opacity = 0.5; //0.5 of opacity in the start
            this.Animate("animation_close", d =>
            {
                DisableBackgroundLayout.Opacity = d / 2; //0.5 of opacity in the end
                PopupLayout.Opacity = d;
            }, 1, 0, 1, 500, Easing.Linear, repeat: () =>
            {
                // These run from the repeat callback, which is called when the fade ends. Hiding
                // here keeps the popup visible until it has faded out.
                PopupLayout.IsEnabled = false;
                PopupLayout.IsVisible = false;
                DisableBackgroundLayout.IsVisible = false;
                return false;
            });

            // The lists are rebuilt at once, while the fade is still running.
            if (updateLists)
            {
                // The description list is rebuilt before the fault list. The two do not depend on
                // each other, since both read only the panel LEDs.
                UpdateDescriptionList();
                UpdateFaultList();
            }
        }
        /// <summary>
        /// Same fade-out and rebuild as ClosePopup, but for the one-column popup and its own
        /// background.
        /// </summary>
        public void ClosePopup1Column(bool updateLists = true)
        {
            // The fade starts at 0.5 to match the opacity the open animation leaves on the
            // background.
            DisableBackgroundLayout1Column.Opacity = 0.5;
            // Uses a different animation name from ClosePopup, so the two close fades are handled
            // separately.
            this.Animate("animation_close1", d =>
            {
                DisableBackgroundLayout1Column.Opacity = d / 2; //0.5 of opacity in the end
                PopupLayout1Column.Opacity = d;
            }, 1, 0, 1, 500, Easing.Linear, repeat: () =>
            {
                // Runs in the repeat callback at the end of the fade, so the popup can still be
                // seen and tapped during the 500 ms.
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
        /// Runs every time the page is shown. It always resets the shared flag, the current-page
        /// pointer, the tap guard and the scroll bars. On the first run it also sizes and
        /// initialises every LED and fills both lists.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Undoes the clear made in OnDisappearing while the page was hidden.
            continueAnimations = true;
            // Static, so it holds the page most recently shown among those that set it.
            MainTroubleshootingPage.currentPage = this;
            // Lets fault taps navigate again after returning from a pushed page.
            backgroundEnabled = true;
            DescriptionListView.VerticalIndicator = ScrollBarVisibility.Always;
            Leds8000TypeListView.VerticalIndicator = ScrollBarVisibility.Always;
            // All sizes are taken from UnitLayout.Height as measured when the page appears. They
            // are set only once, so the LEDs keep their first size.
            if (firstTimeAppearing) //avoid repeat this code more than one time
            {

                // Height, width and CurrentBoxWidth all come from the containing layout's height,
                // which gives a square LED. The int cast drops the fraction, so for example 20.7
                // gives a CurrentBoxWidth of 20 while the requests stay 20.7.
                UnitBoxView.HeightRequest = UnitLayout.Height;
                UnitBoxView.CurrentBoxWidth = (int)(UnitLayout.Height);
                // Forces each panel LED to OffBox and Off, the state that UpdateDescriptionList
                // and VerifyFilter treat as off.
                UnitBoxView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);
                UnitBoxView.WidthRequest = UnitLayout.Height;

                OperBoxView.HeightRequest = OperLayout.Height;
                OperBoxView.CurrentBoxWidth = (int)(OperLayout.Height);
                OperBoxView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);

                OperBoxView.WidthRequest = OperLayout.Height;

                RecBoxView.HeightRequest = RecLayout.Height;
                RecBoxView.CurrentBoxWidth = (int)(RecLayout.Height);
                RecBoxView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);

                RecBoxView.WidthRequest = RecLayout.Height;

                ExpBoxView.HeightRequest = ExpLayout.Height;
                ExpBoxView.CurrentBoxWidth = (int)(ExpLayout.Height);
                ExpBoxView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);
                ExpBoxView.WidthRequest = ExpLayout.Height;

                WifiBoxView.HeightRequest = WifiLayout.Height;
                WifiBoxView.CurrentBoxWidth = (int)(WifiLayout.Height);
                WifiBoxView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);
                WifiBoxView.WidthRequest = WifiLayout.Height;

                PopupGrid.WidthRequest = UnitLayout.Height * 6;
                // PopupGrid uses UnitLayout for both width and height, so its size follows the
                // Unit cell even if the other LED cells differ.
                PopupGrid.HeightRequest = UnitLayout.Height * 9;


                // The popup LEDs are 1.5 times the panel LED height. For example, 20 gives 30, so
                // PopupLayout is 120 wide and PopupGrid is 120 × 180.
                double sizeOfLed = UnitLayout.Height * 1.5;
                // Each sample is sized the same way: height, the int width, the saved base colour,
                // width, and last its fixed status.
                PopupLedBlackView.HeightRequest = sizeOfLed;
                PopupLedBlackView.CurrentBoxWidth = (int)sizeOfLed;
                // The base colour is saved before the status is set, so a flashing view has a
                // colour to return to.
                PopupLedBlackView.CurrentBoxColor = PopupLedBlackView.Color;
                PopupLedBlackView.WidthRequest = sizeOfLed;
                // The black sample is Off. Tapping it copies Off to the panel LED.
                PopupLedBlackView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);
                //OR IN 1 COLUMN
                PopupGrid1Column.WidthRequest = UnitLayout.Height * 4;
                // The starting one-column size is 4 × 7 Unit heights, for example 80 × 140 for 20.
                // The open handler later sets 9, 7 or 6 times the height for Rec and Wifi, and the
                // width never changes after this.
                PopupGrid1Column.HeightRequest = UnitLayout.Height * 7;
                PopupLedBlackView1Column.HeightRequest = sizeOfLed;
                PopupLedBlackView1Column.CurrentBoxWidth = (int)sizeOfLed;
                // Reads the two-column black sample's colour, which is the same OffBox both views
                // were created with.
                PopupLedBlackView1Column.CurrentBoxColor = PopupLedBlackView.Color;
                PopupLedBlackView1Column.WidthRequest = sizeOfLed;
                PopupLedBlackView1Column.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);

                // A solid sample is given LedStatus.On. VerifyFilter matches "Solid" names against
                // LedStatus.On, and UpdateDescriptionList uses On for its Solid titles.
                PopupLedGreenSolidView.HeightRequest = sizeOfLed;
                PopupLedGreenSolidView.CurrentBoxWidth = (int)sizeOfLed;
                PopupLedGreenSolidView.CurrentBoxColor = PopupLedGreenSolidView.Color;
                PopupLedGreenSolidView.WidthRequest = sizeOfLed;
                PopupLedGreenSolidView.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.On);

                PopupLedGreenSolidView1Column.HeightRequest = sizeOfLed;
                PopupLedGreenSolidView1Column.CurrentBoxWidth = (int)sizeOfLed;
                // Every one-column sample copies its CurrentBoxColor from the matching two-column
                // view, whose colour was set to the same value.
                PopupLedGreenSolidView1Column.CurrentBoxColor = PopupLedGreenSolidView.Color;
                PopupLedGreenSolidView1Column.WidthRequest = sizeOfLed;
                PopupLedGreenSolidView1Column.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.On);

                PopupLedGreenFlashingView.HeightRequest = sizeOfLed;
                PopupLedGreenFlashingView.CurrentBoxWidth = (int)sizeOfLed;
                PopupLedGreenFlashingView.CurrentBoxColor = PopupLedGreenFlashingView.Color;
                PopupLedGreenFlashingView.WidthRequest = sizeOfLed;
                // Flashing samples start their flashing here and are restarted in the else branch
                // below when the page comes back.
                PopupLedGreenFlashingView.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.Flashing);


                PopupLedBlueSolidView.HeightRequest = sizeOfLed;
                PopupLedBlueSolidView.CurrentBoxWidth = (int)sizeOfLed;
                PopupLedBlueSolidView.CurrentBoxColor = PopupLedBlueSolidView.Color;
                PopupLedBlueSolidView.WidthRequest = sizeOfLed;
                PopupLedBlueSolidView.SetFlashingStatus(RoundedFlashingBoxView.BlueBox, RoundedFlashingBoxView.LedStatus.On);

                PopupLedBlueFlashingView.HeightRequest = sizeOfLed;
                PopupLedBlueFlashingView.CurrentBoxWidth = (int)sizeOfLed;
                PopupLedBlueFlashingView.CurrentBoxColor = PopupLedBlueFlashingView.Color;
                PopupLedBlueFlashingView.WidthRequest = sizeOfLed;
                PopupLedBlueFlashingView.SetFlashingStatus(RoundedFlashingBoxView.BlueBox, RoundedFlashingBoxView.LedStatus.Flashing);

                PopupLedRedSolidView.HeightRequest = sizeOfLed;
                PopupLedRedSolidView.CurrentBoxWidth = (int)sizeOfLed;
                PopupLedRedSolidView.CurrentBoxColor = PopupLedRedSolidView.Color;
                PopupLedRedSolidView.WidthRequest = sizeOfLed;
                PopupLedRedSolidView.SetFlashingStatus(RoundedFlashingBoxView.RedBox, RoundedFlashingBoxView.LedStatus.On);


                PopupLedBlueSolidView1Column.HeightRequest = sizeOfLed;
                PopupLedBlueSolidView1Column.CurrentBoxWidth = (int)sizeOfLed;
                PopupLedBlueSolidView1Column.CurrentBoxColor = PopupLedBlueSolidView.Color;
                PopupLedBlueSolidView1Column.WidthRequest = sizeOfLed;
                PopupLedBlueSolidView1Column.SetFlashingStatus(RoundedFlashingBoxView.BlueBox, RoundedFlashingBoxView.LedStatus.On);

                PopupLedRedSolidView1Column.HeightRequest = sizeOfLed;
                PopupLedRedSolidView1Column.CurrentBoxWidth = (int)sizeOfLed;
                PopupLedRedSolidView1Column.CurrentBoxColor = PopupLedRedSolidView.Color;
                PopupLedRedSolidView1Column.WidthRequest = sizeOfLed;
                PopupLedRedSolidView1Column.SetFlashingStatus(RoundedFlashingBoxView.RedBox, RoundedFlashingBoxView.LedStatus.On);

                PopupLedRedFlashingView1Column.HeightRequest = sizeOfLed;
                PopupLedRedFlashingView1Column.CurrentBoxWidth = (int)sizeOfLed;
                PopupLedRedFlashingView1Column.CurrentBoxColor = PopupLedRedFlashingView.Color;
                PopupLedRedFlashingView1Column.WidthRequest = sizeOfLed;
                PopupLedRedFlashingView1Column.SetFlashingStatus(RoundedFlashingBoxView.RedBox, RoundedFlashingBoxView.LedStatus.Flashing);

                PopupLedRedFlashingView.HeightRequest = sizeOfLed;
                PopupLedRedFlashingView.CurrentBoxWidth = (int)sizeOfLed;
                PopupLedRedFlashingView.CurrentBoxColor = PopupLedRedFlashingView.Color;
                PopupLedRedFlashingView.WidthRequest = sizeOfLed;
                PopupLedRedFlashingView.SetFlashingStatus(RoundedFlashingBoxView.RedBox, RoundedFlashingBoxView.LedStatus.Flashing);

                // Four sample widths, for example 120 for a sample size of 30. PopupLayout's
                // height is not set here.
                PopupLayout.WidthRequest = sizeOfLed * 4;

                // Both lists are built only after the LEDs have their Off state, so the first view
                // shows the all-off entry.
                UpdateDescriptionList();
                // At this point all five panel LEDs are Off, so the fault list holds the groups
                // that VerifyFilter accepts for an all-off panel.
                UpdateFaultList();
            }
            else
            {
                // Only flashing views are restarted. Solid and off views keep their look when the
                // page comes back.
                if (UnitBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    // Passes the LED's own colour and status back in, so its state does not
                    // change; only the flashing restarts.
                    UnitBoxView.SetFlashingStatus(UnitBoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing); //force redraw
                }
                if (OperBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    OperBoxView.SetFlashingStatus(OperBoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing); //force redraw
                }
                if (RecBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    RecBoxView.SetFlashingStatus(RecBoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing); //force redraw
                }
                if (ExpBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    ExpBoxView.SetFlashingStatus(ExpBoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing); //force redraw
                }
                if (WifiBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    WifiBoxView.SetFlashingStatus(WifiBoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing); //force redraw
                }
                // Of the samples, only the three two-column flashing ones are restarted. The
                // one-column red flashing sample is not in this list.
                if (PopupLedGreenFlashingView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    PopupLedGreenFlashingView.SetFlashingStatus(PopupLedGreenFlashingView.Color, RoundedFlashingBoxView.LedStatus.Flashing); //force redraw
                }
                if (PopupLedBlueFlashingView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    PopupLedBlueFlashingView.SetFlashingStatus(PopupLedBlueFlashingView.Color, RoundedFlashingBoxView.LedStatus.Flashing); //force redraw
                }
                if (PopupLedRedFlashingView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                {
                    PopupLedRedFlashingView.SetFlashingStatus(PopupLedRedFlashingView.Color, RoundedFlashingBoxView.LedStatus.Flashing); //force redraw
                }
            }
            // Cleared at the end of every run, so the sizing block above runs only on the first
            // appearance.
            firstTimeAppearing = false;
        }

        /// <summary>
        /// Builds the text for the current panel in a fixed order: Unit, Oper, Rec, Exp, then Wifi.
        /// Each LED adds at most one entry, and some colour and status pairs add none, so the list
        /// can hold anything from zero to five entries.
        /// </summary>
        public void UpdateDescriptionList()
        {
            // A new list on each call. Each LedDescriptionClass is created fresh, so the flags set
            // at the end never carry over from earlier calls.
            List<LedDescriptionClass> descriptionList = new List<LedDescriptionClass>();
            // If every LED is off, a single "All LEDs - Off" entry replaces all per-LED entries.
            if (flashingLeds.Where(led => led.flashingStatus != RoundedFlashingBoxView.LedStatus.Off).ToArray().Length == 0)
            {
                // This single entry is the whole list when every slot is Off, Wifi included. The
                // per-LED branches below are then skipped entirely.
                descriptionList.Add(new LedDescriptionClass
                {
                    title = "All LEDs - Off",
                    description = "System Powered Down"
                });
            }
            else
            {
                // Unit is chosen by colour first. An Off Unit carries OffBox, which matches none
                // of the three tests, so it adds no entry when some other LED is on.
                if (UnitBoxView.Color == RoundedFlashingBoxView.BlueBox)
                {
                    // Inside each colour only On and Flashing add text. Any other status leaves
                    // Unit out of the list.
                    if (UnitBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                    {
                        descriptionList.Add(new LedDescriptionClass
                        {
                            title = "Unit LED - Blue Solid",
                            description = "The operating system is loaded but the unit's software application is still loading"
                        });
                    }
                    else if (UnitBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                    {
                        // The general text, kept when the lower-cased name matches neither test
                        // below. The first test that matches replaces it.
                        string description = "The unit is booting up after the power switch has been turned on or power has been applied, or after a software reboot.";
                        // RideSafe and non-IPX X-Series have their own text. Any other line keeps
                        // the general text.
                        if (product_group.ToLower().Contains("ridesafe"))
                        {
                            description = "On for one second, off for one second. Normal indication that the unit is starting up.On for two seconds, off for two seconds. Indicates that the temperature of the unit is too low or too high at startup. The NVR will not start up and the External Status LED will continue to flash until the unit reaches operating temperature. At operating temperature, the NVR will start up and the LED will flash for 10 seconds at the normal one second delay.";
                        }
                        else if (product_group.ToLower().Contains("x-series") && !product_group.ToLower().Contains("ipx"))
                        {
                            description = "The unit is booting up after the keyed power switch has been turned on or after a software reboot";
                        }
                        // The title stays the same whichever text was chosen, so only the
                        // description changes by product line.
                        descriptionList.Add(new LedDescriptionClass
                        {
                            title = "Unit LED - Blue Flashing",
                            description = description
                        });
                    }
                }
                else if (UnitBoxView.Color == RoundedFlashingBoxView.GreenBox)
                {
                    // Green Unit entries: solid has one text for every line, while flashing text
                    // depends on the name.
                    if (UnitBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                    {
                        descriptionList.Add(new LedDescriptionClass
                        {
                            title = "Unit LED - Green Solid",
                            description = "The unit and hardware are operating correctly"
                        });
                    }
                    else if (UnitBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                    {
                        // The longer name is tested first, because it also contains the shorter
                        // "x-series" tested in the else-if. Reversing the order would give it the
                        // wrong text.
                        string description = "The power On/Off pinhole has been pressed, the power switch has been turned off (2U model only), or the AC power has been removed — the system is waiting for software to complete the shutdown of the unit.";
                        if (product_group.ToLower().Contains("x-series ipx"))
                        {
                            description = "The power On/Off pinhole has been pressed or the AC power has been removed — the system is waiting for software to complete the shutdown of the unit.";
                        }
                        else if (product_group.ToLower().Contains("x-series") || product_group.ToLower().Contains("ridesafe"))
                        {
                            description = "The keyed power switch has been turned off or power has been removed - the system is waiting for software to complete the shutdown of the unit";
                        }
                        descriptionList.Add(new LedDescriptionClass
                        {
                            title = "Unit LED - Green Flashing",
                            description = description
                        });
                    }
                }
                else if (UnitBoxView.Color == RoundedFlashingBoxView.RedBox)
                {
                    // Red solid has one text for every line. Red flashing is added only for names
                    // containing the longer substring.
                    if (UnitBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                    {
                        descriptionList.Add(new LedDescriptionClass
                        {
                            title = "Unit LED - Red Solid",
                            description = "The hardware watchdog timer has expired and reset the system"
                        });
                    }
                    else if (UnitBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                    {
                        // Red flashing Unit has text only for X-Series IPX. Other lines add no
                        // entry.
                        if (product_group.ToLower().Contains("x-series ipx"))
                        {
                            descriptionList.Add(new LedDescriptionClass
                            {
                                title = "Unit LED - Red Flashing",
                                description = "The unit’s temperature is too hot for startup. The flashing red unit LED indicates that startup is delayed until the fans cool the unit to an acceptable temperature."
                            });
                        }
                    }
                }
                // Unlike Rec and Exp, an Oper LED that is off adds no entry.
                if (OperBoxView.flashingStatus != RoundedFlashingBoxView.LedStatus.Off)
                {
                    // Blue solid text depends on the name, and blue flashing uses one text for
                    // every line.
                    if (OperBoxView.Color == RoundedFlashingBoxView.BlueBox)
                    {
                        if (OperBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                        {
                            string description = "A system-level problem (non-critical) has been reported";
                            if (product_group.ToLower().Contains("ridesafe xt") || product_group.ToLower().Contains("x-series"))
                            {
                                // Inserted into the interpolated string below, so the tool named
                                // in the text can be changed in this one variable.
                                string descriptionComponent = "Smart Deploy or Command Client";
                                description = $"Software is loaded, waiting for confirmation that all required recorder subsystems have started successfully (software version 6.3.0 and higher).If blue remains solid, indicates that a recorder subsystem non-critical error has been detected.\nFor non-critical errors use the {descriptionComponent} software to review the health alert and determine a possible resolution.";
                            }
                            descriptionList.Add(new LedDescriptionClass
                            {
                                title = "Operational LED - Blue Solid",
                                description = description
                            });
                        }
                        else if (OperBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                        {
                            descriptionList.Add(new LedDescriptionClass
                            {
                                title = "Operational LED - Blue Flashing",
                                description = "For recorders running software version 6.3.0 and higher, a flashing blue Operation LED means the operating system is available but the software is still loading"
                            });
                        }

                    }
                    else if (OperBoxView.Color == RoundedFlashingBoxView.GreenBox)
                    {
                        // Green Oper entries. The flashing text has a general version and two
                        // name-based versions.
                        if (OperBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                        {
                            descriptionList.Add(new LedDescriptionClass
                            {
                                title = "Operational LED - Green Solid",
                                description = "The software in the unit is operating correctly, and the unit is powered and running"
                            });
                        }
                        else if (OperBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                        {
                            // General text, kept when the name matches neither of the two
                            // substrings tested below.
                            string description = "The operating system is available but the software is still loading";
                            // "ridesafe xt" is tested before "x-series", so the sleep-mode text
                            // wins for RideSafe XT names.
                            if (product_group.ToLower().Contains("ridesafe xt"))
                            {
                                description = "The recorder is in sleep mode";
                            }
                            else if (product_group.ToLower().Contains("x-series"))
                            {
                                description = "For recorders running software 6.2.0 and lower, a flashing green Operation LED means the operating system is available but the software is still loading";
                            }
                            descriptionList.Add(new LedDescriptionClass
                            {
                                title = "Operational LED - Green Flashing",
                                description = description
                            });
                        }
                    }
                    else if (OperBoxView.Color == RoundedFlashingBoxView.RedBox)
                    {
                        // Chosen before the status check, so the tool name is picked even when the
                        // red Oper LED is flashing and no entry is added. The trailing space is
                        // needed because the string is joined directly to the next word.
                        string moreOptionsMessage = "Use the Administrator Console or Command Client ";
                        // Only the tool named in the red solid text changes by line. Red flashing
                        // Oper adds no entry.
                        if (product_group.ToLower().Contains("x-series"))
                        {
                            moreOptionsMessage = "Use Smart Deploy or Command Client ";
                        }
                        else if (product_group.ToLower().Contains("ridesafe xt"))
                        {
                            moreOptionsMessage = "Use Command Client ";
                        }
                        // Only red solid adds an entry. The message reads, for example, "A
                        // critical error has occurred. Use Command Client software application to
                        // review…".
                        if(OperBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                        {
                            descriptionList.Add(new LedDescriptionClass
                            {
                                title = "Operational LED - Red Solid",
                                description = $"A critical error has occurred. {moreOptionsMessage}software application to review the health alert and determine a possible resolution."
                            });
                        }
                    }
                }
                // Rec is tested for Off first, so an Off Rec always adds its entry whatever colour
                // it has.
                if (RecBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Off)
                {
                    descriptionList.Add(new LedDescriptionClass
                    {
                        title = "Recording LED - Off",
                        description = "The system is starting up or is not currently configured to record"
                    });
                }
                else if (RecBoxView.Color == RoundedFlashingBoxView.GreenBox)
                {
                    // Green Rec: the solid and flashing texts are the same for every line.
                    if (RecBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                    {
                        descriptionList.Add(new LedDescriptionClass
                        {
                            title = "Recording LED - Green Solid",
                            description = "Actively recording as configured (the recorder may be configured to record continuously or only configured to record when triggered by an alarm or a schedule)"
                        });
                    }
                    else if (RecBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                    {
                        // The green flashing text is the same for every product line.
                        descriptionList.Add(new LedDescriptionClass
                        {
                            title = "Recording LED - Green Flashing",
                            description = "Recorder is both actively recording and importing sleep mode data"
                        });
                    }
                }
                else if (RecBoxView.Color == RoundedFlashingBoxView.BlueBox)
                {
                    // Blue Rec: both states have texts that are the same for every line.
                    if (RecBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                    {
                        descriptionList.Add(new LedDescriptionClass
                        {
                            title = "Recording LED - Blue Solid",
                            description = "There is a recording problem unrelated to the recorder. One or more cameras may be disconnected or offline, or one or more storage groups may be disconnected, offline, or removed."
                        });
                    }
                    else if (RecBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                    {
                        descriptionList.Add(new LedDescriptionClass
                        {
                            title = "Recording LED - Blue Flashing",
                            description = "There is a recording problem unrelated to the recorder and it is importing sleep mode data"
                        });
                    }
                }
                else if (RecBoxView.Color == RoundedFlashingBoxView.RedBox)
                {
                    // Red Rec: solid text is the same for every line. Flashing adds an entry only
                    // for names that contain "ridesafe".
                    if (RecBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                    {
                        descriptionList.Add(new LedDescriptionClass
                        {
                            title = "Recording LED - Red Solid",
                            description = "A system-level problem has occurred which is affecting current recording or will affect future recording"
                        });
                    }
                    else if (RecBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                    {
                        // "ridesafe xt" must be tested before "ridesafe", because every XT name
                        // also contains "ridesafe".
                        if (product_group.ToLower().Contains("ridesafe xt"))
                        {
                            // Names containing the longer substring get this text. Other names
                            // that contain "ridesafe" get the shutdown text, and every other name
                            // gets no red flashing entry.
                            descriptionList.Add(new LedDescriptionClass
                            {
                                title = "Recording LED - Red Flashing",
                                description = "There is a recorder-level problem and it is importing sleep mode data"
                            });
                        }
                        else if (product_group.ToLower().Contains("ridesafe"))
                        {
                            descriptionList.Add(new LedDescriptionClass
                            {
                                title = "Recording LED - Red Flashing",
                                description = "The unit is shutting down"
                            });
                        }
                    }
                }
                // As with Rec, Off is checked first, so an Off Exp always adds its entry.
                if (ExpBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Off)
                {
                    descriptionList.Add(new LedDescriptionClass
                    {
                        title = "Export LED - Off",
                        description = "No external media device is connected or the external device is not usable"
                    });
                }
                else if (ExpBoxView.Color == RoundedFlashingBoxView.BlueBox)
                {
                    // Blue Exp: solid and flashing each have one text for every line.
                    if (ExpBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                    {
                        descriptionList.Add(new LedDescriptionClass
                        {
                            title = "Export LED - Blue Solid",
                            description = "External media device detected"
                        });
                    }
                    else if (ExpBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                    {
                        // The flashing text is built in two parts, and the second is appended
                        // straight after "OR ", which gives three alternative causes in one
                        // description.
                        string description = "A request to export media clips to an external media device has been initiated but the recorder is still logging the media. Exporting will not start until the recorder finishes logging the media OR ";
                        description += "Media clips are ready to be exported to the external media device but no external device is detected OR The external media device is full. Empty the device or insert a new one";
                        descriptionList.Add(new LedDescriptionClass
                        {
                            title = "Export LED - Blue Flashing",
                            description = description
                        });
                    }
                }
                else if (ExpBoxView.Color == RoundedFlashingBoxView.GreenBox)
                {
                    // Green Exp entries for transfer done and transfer running.
                    if (ExpBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                    {
                        descriptionList.Add(new LedDescriptionClass
                        {
                            title = "Export LED - Green Solid",
                            description = "Media transfer is complete"
                        });
                    }
                    else if (ExpBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                    {
                        descriptionList.Add(new LedDescriptionClass
                        {
                            title = "Export LED - Green Flashing",
                            description = "Media transfer is in progress"
                        });
                    }
                }
                else if (ExpBoxView.Color == RoundedFlashingBoxView.RedBox && ExpBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                {
                    // Red is tested together with On in the condition above, so a red flashing Exp
                    // adds no entry.
                    descriptionList.Add(new LedDescriptionClass
                    {
                        title = "Export LED - Red Solid",
                        description = "Failure of media transfer"
                    });
                }
                // Wifi entries are shown only when the page was opened with Wifi support. Wifi
                // states other than off and green solid add no entry.
                if (supportWifiStatus)
                {
                    // Off is tested before colour, so an Off Wifi adds its entry when Wifi is
                    // supported, as Rec and Exp do.
                    if (WifiBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Off)
                    {
                        descriptionList.Add(new LedDescriptionClass
                        {
                            title = "Wifi LED - Off",
                            description = "The system is starting up or wifi is currently disabled"
                        });
                    }
                    else if (WifiBoxView.Color == RoundedFlashingBoxView.GreenBox && WifiBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                    {
                        // The only Wifi state with a colour that has text. Blue, red and green
                        // flashing Wifi states add nothing.
                        descriptionList.Add(new LedDescriptionClass
                        {
                            title = "Wifi LED - Green Solid",
                            description = "Wifi is powered and enabled"
                        });
                    }
                }
            }
            // Only the first and last entries get their flag set to 0. The other entries keep the
            // value set in LedDescriptionClass.
            if (descriptionList.Count > 0)
            {
                // With a single entry, that entry gets both flags set to 0. With no entries, for
                // example a red flashing Unit on a line without that text and every other LED off
                // but Rec or Exp… the list always has at least one entry in practice only when
                // some branch matched, and the check guards the empty case.
                descriptionList.First().notFirst = 0;
                descriptionList.Last().notLast = 0;
            }
            // Replaces the list's source on each call, with a new list object.
            DescriptionListView.ItemsSource = descriptionList;
            DescriptionListView.VerticalIndicator = ScrollBarVisibility.Always;
        }
    }
}
