/*
 * Lets the user copy a recorder's six front-panel LEDs (Power, HDD, Oper, WAN, LAN and a Power Max
 * LED labelled "!") and narrows a product's troubleshooting groups to those that match the chosen
 * lights. Tapping an LED's tap layout opens a popup: the multi-column PopupLayout for Oper, or the
 * one-column PopupLayout1Column for the others. Each popup holds sample LEDs in the colours and
 * states that LED can show. Tapping a sample copies its colour and flashing state onto the
 * matching main LED, and closing the popup then rebuilds the description list through
 * UpdateDescriptionList and the fault list through UpdateFaultList, which keeps only the groups
 * VerifyFilter accepts. The six main LEDs are held both in named fields and in flashingLeds, whose
 * order (0 Power to 5 Power Max) is the index scheme VerifyFilter relies on. Tapping a fault opens
 * its step page and records the chosen issue in static fields on WarrantyCheckPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace PritaRo
{
	public partial class RecorderLedsFilterPage : CustomContentPage
    {
        /// <summary>
        /// Passed on to TroubleshootingStepsPage as steps_main_product_group when a fault is
        /// tapped; nothing else on this page reads it.
        /// </summary>
        public string main_product_group = "";

		/// <summary>
		/// Each main LED has two names that point at the same view, so PowerBoxView is BoxView_1,
		/// HDDBoxView is BoxView_2, and so on. The Popup* views are the sample LEDs offered in the
		/// two popups, and the 1Column ones are wired to the one-column tap handler.
		/// </summary>
		RoundedFlashingBoxView PowerBoxView, HDDBoxView, OperBoxView, WANBoxView, LANBoxView, PowerMaxBoxView,
		BoxView_1, BoxView_2, BoxView_3, BoxView_4, BoxView_5, BoxView_6,
		PopupLedBlackView, PopupLedGreenSolidView, PopupLedGreenFlashingView, PopupLedBlueSolidView, PopupLedBlueFlashingView, 
        PopupLedRedSolidView, PopupLedRedFlashingView,
		PopupLedBlackView1Column, PopupLedGreenSolidOrFlashingView1Column, PopupLedRedSolidView1Column, PopupLedRedGreenFlashingView1Column;

		/// <summary>
		/// labelPopup titles the multi-column popup and labelPopup1Column titles the one-column
		/// popup. The one-column tap handler routes on the exact text of labelPopup1Column, so the
		/// strings set when the popup opens must match the ones it compares against.
		/// </summary>
		Label labelPopup, labelPopup1Column;
		/// <summary>
		/// Cleared on the first fault tap so that a quick second tap cannot push another page;
		/// OnAppearing sets it back to true.
		/// </summary>
		bool backgroundEnabled = true;
		/// <summary>
		/// Static, so it is shared by every instance of this page; OnDisappearing clears it and
		/// OnAppearing sets it, together with the flag of the same name on FourLedsFilterPage.
		/// </summary>
		public static bool continueAnimations = true;

        /// <summary>
        /// productGroup is the key matched against product_type when the product is looked up;
        /// product_group holds the same constructor value and is what gets passed to
        /// TroubleshootingStepsPage.
        /// </summary>
        public string productGroup = "";
		string product_group = "";
		bool fromRMA = false;

		/// <summary>
		/// Main LEDs in fixed order: 0 Power, 1 HDD, 2 Oper, 3 WAN, 4 LAN, 5 Power Max.
		/// VerifyFilter indexes this array, so reordering the constructor assignments changes which
		/// LED a filter keyword checks.
		/// </summary>
		RoundedFlashingBoxView[] flashingLeds = new RoundedFlashingBoxView[6];

		/// <summary>
		/// Tapping the dimmed background outside the popup closes it with false, so the lists are
		/// not rebuilt when no LED was changed.
		/// </summary>
		void DisableBackgroundTapped(object sender, System.EventArgs e)
		{
			ClosePopup(false);
		}

		/// <summary>
		/// Same as DisableBackgroundTapped but for the one-column popup: it closes the popup
		/// without rebuilding the lists.
		/// </summary>
		void DisableBackground1ColumnTapped(object sender, System.EventArgs e)
		{
			ClosePopup1Column(false);
		}

		/// <summary>
		/// Opens the sub-steps page for the AssociatedGroup of the tapped view. The sender must be
		/// a CustomBoxView or the cast throws, and a true CheckIfAlreadyTapped result skips the
		/// navigation.
		/// </summary>
		public async void ExecuteTap(object sender, EventArgs args)
		{
			if (CheckIfAlreadyTapped())
				return;

			await Navigation.PushAsync(new TroubleshootingSubStepsPage(((CustomBoxView)sender).AssociatedGroup));
		}

		/// <summary>
		/// Decides whether OnAppearing does the one-time sizing and first list build, or only
		/// resumes the flashing LEDs.
		/// </summary>
		bool firstTimeAppearing = true;

		/// <summary>
		/// Builds the six main LEDs and their labels, the popup sample LEDs and their tap handlers.
		/// Sizing is left to the first OnAppearing because it depends on measured layout heights.
		/// </summary>
		public RecorderLedsFilterPage(string product_group, bool fromRMA = false)
		{
			InitializeComponent();

			DescriptionListView.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
			{
				// Setting SelectedItem to null raises ItemSelected again with a null item; this
				// check keeps that second event from looping.
				if (((ListView)sender).SelectedItem != null)
				{
					((ListView)sender).SelectedItem = null;
				}
			};

			// Clears any issue chosen on an earlier visit, so WarrantyCheckPage only sees an issue
			// once a fault is tapped on this page.
			WarrantyCheckPage.issueFromTroubleshooting = "";
			WarrantyCheckPage.issueCodeFromTroubleshooting = "";
			this.product_group = product_group;
			this.fromRMA = fromRMA;

			var disableBackgroundTapGesture = new TapGestureRecognizer();
			// Taps on either dimmed background layout close its own popup through the handlers
			// defined above.
			DisableBackgroundLayout.GestureRecognizers.Add(disableBackgroundTapGesture);
			disableBackgroundTapGesture.Tapped += DisableBackgroundTapped;

			var disableBackground1ColumnTapGesture = new TapGestureRecognizer();
			DisableBackgroundLayout1Column.GestureRecognizers.Add(disableBackground1ColumnTapGesture);
			disableBackground1ColumnTapGesture.Tapped += DisableBackground1ColumnTapped;

			productGroup = this.product_group;

			// Takes the first product whose product_type equals productGroup. With no match, the
			// fault list gets no items and no tap handler is attached.
			var product = App.troubleshootingHandler.products.Where(p => p.product_type == productGroup).FirstOrDefault();
			if (product != null)
			{
				// Starts with every group of the product; the list is first narrowed by
				// UpdateFaultList during the first OnAppearing.
				LedsELRecorderTypeListView.ItemsSource = product.groups;
				LedsELRecorderTypeListView.HasUnevenRows = true;
				LedsELRecorderTypeListView.ItemTapped += ListViewTapped;
			}

            DescriptionListView.ItemTapped += (object sender, ItemTappedEventArgs e) =>
            {
                // don't do anything if the user selects an item
                ((ListView)sender).SelectedItem = null;
            };
			// Rows take their own heights, since the description texts differ in length.
			DescriptionListView.HasUnevenRows = true;

			// Each main LED starts in the off colour and is centred in its layout (proportional
			// position 0.5, 0.5 with automatic size); its size is set later in OnAppearing.
			BoxView_1 = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.OffBox, Opacity = 1 };
			PowerLayout.Children.Add(BoxView_1, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			flashingLeds[0] = BoxView_1;
			PowerBoxView = BoxView_1;
			BoxView_2 = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.OffBox, Opacity = 1 };
			HDDLayout.Children.Add(BoxView_2, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			flashingLeds[1] = BoxView_2;
			HDDBoxView = BoxView_2;
			BoxView_3 = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.OffBox, Opacity = 1 };
			OperLayout.Children.Add(BoxView_3, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			flashingLeds[2] = BoxView_3;
			OperBoxView = BoxView_3;
			BoxView_4 = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.OffBox, Opacity = 1 };
			WANLayout.Children.Add(BoxView_4, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			flashingLeds[3] = BoxView_4;
			WANBoxView = BoxView_4;
			BoxView_5 = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.OffBox, Opacity = 1 };
			LANLayout.Children.Add(BoxView_5, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			flashingLeds[4] = BoxView_5;
			LANBoxView = BoxView_5;
			BoxView_6 = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.OffBox, Opacity = 1 };
			PowerMaxLayout.Children.Add(BoxView_6, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			flashingLeds[5] = BoxView_6;
			PowerMaxBoxView = BoxView_6;

			// Scale for every label on the page: 1.2 on a tablet and 0.8 otherwise, so on a phone
			// a label renders at 80% of its natural size.
			double sizeFactor = DependencyService.Get<IDeviceInfoService>().IsTablet() ? 1.2 : 0.8;

			var PowerLabel = new Label { Text = "Power", TextColor = Xamarin.Forms.Color.White, Scale = sizeFactor, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
			PowerLabelLayout.Children.Add(PowerLabel, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);

			var HDDLabel = new Label { Text = "HDD", TextColor = Xamarin.Forms.Color.White, Scale = sizeFactor, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
			HDDLabelLayout.Children.Add(HDDLabel, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);

			var OperLabel = new Label { Text = "Oper", TextColor = Xamarin.Forms.Color.White, Scale = sizeFactor, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
			OperLabelLayout.Children.Add(OperLabel, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);

			var WANLabel = new Label { Text = "WAN", TextColor = Xamarin.Forms.Color.White, Scale = sizeFactor, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
			WANLabelLayout.Children.Add(WANLabel, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);

			var LANLabel = new Label { Text = "LAN", TextColor = Xamarin.Forms.Color.White, Scale = sizeFactor, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
			LANLabelLayout.Children.Add(LANLabel, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);

			// The Power Max LED carries only "!" as its panel label; its full name appears in the
			// popup title.
			var PowerMaxLabel = new Label { Text = "!", TextColor = Xamarin.Forms.Color.White, Scale = sizeFactor, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
			PowerMaxLabelLayout.Children.Add(PowerMaxLabel, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);

			// A single recognizer is shared by all six tap layouts; the handler tells them apart
			// by the Position of the LayoutBack4Leds that raised it.
			var showPopupTapGesture = new TapGestureRecognizer();

            showPopupTapGesture.Tapped += (object sender, EventArgs e) =>
			{
				// Storing the position on PopupLayout is how the multi-column sample handler later
				// learns which main LED to update, and it is set even when the one-column popup is
				// the one shown.
				PopupLayout.Position = ((LayoutBack4Leds)sender).Position;

				// Restores the red sample colours before the switch. The Oper, WAN and Power Max
				// cases recolour these same views orange or yellow, and that colour would
				// otherwise carry over into the next popup.
				PopupLedRedSolidView.SetFlashingStatus(RoundedFlashingBoxView.RedBox, RoundedFlashingBoxView.LedStatus.On);
				PopupLedRedFlashingView.SetFlashingStatus(RoundedFlashingBoxView.RedBox, RoundedFlashingBoxView.LedStatus.Flashing);

				PopupLedRedSolidView1Column.SetFlashingStatus(RoundedFlashingBoxView.RedBox, RoundedFlashingBoxView.LedStatus.On);

				// Set to true by every case except Oper (position 2), which uses the multi-column
				// popup; an unknown position also leaves it false.
				bool oneColumnPopup = false;

				switch (PopupLayout.Position)
				{
					// Power offers green solid only: the green layout is shown and the red one
					// hidden.
					case 0:
						labelPopup1Column.Text = "Power";

						PopupLedGreenSolidLayout1Column.IsVisible = true;
						PopupLedRedSolidLayout1Column.IsVisible = false;
						PopupLedGreenFlashingLayout.IsVisible = false;

						PopupLedGreenSolidOrFlashingView1Column.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.On);

						oneColumnPopup = true;

						// The popup is six Power LED heights tall; row 3 takes all the star space
						// and rows 4 and 5 collapse to zero.
						PopupGrid1Column.HeightRequest = PowerLayout.Height * 6;

						PopupGrid1Column.RowDefinitions.ElementAt(3).Height = new GridLength(25, GridUnitType.Star);
						PopupGrid1Column.RowDefinitions.ElementAt(4).Height = new GridLength(0, GridUnitType.Absolute);
						PopupGrid1Column.RowDefinitions.ElementAt(5).Height = new GridLength(0, GridUnitType.Absolute);

						break;
					// HDD offers three samples in the one-column popup: red solid, green flashing
					// (the shared green view is switched to Flashing here) and green flashing with
					// red as the alternate colour.
					case 1:
						labelPopup1Column.Text = "HDD";

						PopupLedRedSolidLayout1Column.IsVisible = true;

						PopupLedGreenSolidOrFlashingView1Column.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.Flashing);

						PopupLedGreenSolidLayout1Column.IsVisible = true;
						PopupLedRedGreenFlashingLayout1Column.IsVisible = true;
						PopupLedRedGreenFlashingView1Column.IsVisible = true;

						PopupLedRedGreenFlashingView1Column.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.Flashing, alternateColor: RoundedFlashingBoxView.RedBox);

						oneColumnPopup = true;

						// Taller than the other one-column cases at nine Power LED heights, with
						// rows 3 to 5 sharing equal star space and row 6 a small 3-star gap. For a
						// 40-unit LED that is 360 units.
						PopupGrid1Column.HeightRequest = PowerLayout.Height * 9;

						PopupGrid1Column.RowDefinitions.ElementAt(3).Height = new GridLength(25, GridUnitType.Star);
						PopupGrid1Column.RowDefinitions.ElementAt(4).Height = new GridLength(25, GridUnitType.Star);
						PopupGrid1Column.RowDefinitions.ElementAt(5).Height = new GridLength(25, GridUnitType.Star);
						PopupGrid1Column.RowDefinitions.ElementAt(6).Height = new GridLength(3, GridUnitType.Star);

						break;
					// Oper uses the multi-column popup. The green-flashing and blue samples are
					// hidden and the two red samples are recoloured orange, which gives orange
					// solid and orange flashing choices.
					case 2:
						labelPopup.Text = "Oper";

						PopupLedGreenFlashingLayout.IsVisible = false;

						PopupLedBlueSolidLayout.IsVisible = false;
						PopupLedBlueFlashingLayout.IsVisible = false;

						PopupLedRedFlashingLayout.IsVisible = true;
						PopupLedRedSolidLayout.IsVisible = true;

						PopupLedRedSolidView.SetFlashingStatus(RoundedFlashingBoxView.OrangeBox, RoundedFlashingBoxView.LedStatus.On);
						PopupLedRedFlashingView.SetFlashingStatus(RoundedFlashingBoxView.OrangeBox, RoundedFlashingBoxView.LedStatus.Flashing);

						// The popup is six Oper LED heights wide and eight tall, which overrides
						// the 6 by 9 set in the first OnAppearing, and row 4 is collapsed.
						PopupGrid.WidthRequest = OperLayout.Height * 6;
						PopupGrid.HeightRequest = OperLayout.Height * 8;

						PopupGrid.RowDefinitions.ElementAt(4).Height = new GridLength(0, GridUnitType.Absolute);

						break;
					// WAN offers only an orange solid sample, made by recolouring the red
					// one-column view; row 4 gets the space and rows 3 and 5 collapse.
					case 3:
						labelPopup1Column.Text = "WAN";

						PopupLedGreenSolidLayout1Column.IsVisible = false;
						PopupLedRedSolidLayout1Column.IsVisible = true;
						PopupLedGreenFlashingLayout.IsVisible = false;
						PopupLedRedGreenFlashingLayout1Column.IsVisible = false;

						PopupLedRedSolidView1Column.SetFlashingStatus(RoundedFlashingBoxView.OrangeBox, RoundedFlashingBoxView.LedStatus.On);

						oneColumnPopup = true;

						PopupGrid1Column.HeightRequest = PowerLayout.Height * 6;

						PopupGrid1Column.RowDefinitions.ElementAt(3).Height = new GridLength(0, GridUnitType.Absolute);
						PopupGrid1Column.RowDefinitions.ElementAt(4).Height = new GridLength(25, GridUnitType.Star);
						PopupGrid1Column.RowDefinitions.ElementAt(5).Height = new GridLength(0, GridUnitType.Absolute);

						break;
					// LAN offers green solid only and is laid out the same way as the Power case.
					case 4:
						labelPopup1Column.Text = "LAN";

						PopupLedGreenSolidLayout1Column.IsVisible = true;
						PopupLedRedSolidLayout1Column.IsVisible = false;
						PopupLedGreenFlashingLayout.IsVisible = false;
						PopupLedRedGreenFlashingLayout1Column.IsVisible = false;

						PopupLedGreenSolidOrFlashingView1Column.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.On);

						oneColumnPopup = true;

						PopupGrid1Column.HeightRequest = PowerLayout.Height * 6;

						PopupGrid1Column.RowDefinitions.ElementAt(3).Height = new GridLength(25, GridUnitType.Star);
						PopupGrid1Column.RowDefinitions.ElementAt(4).Height = new GridLength(0, GridUnitType.Absolute);
						PopupGrid1Column.RowDefinitions.ElementAt(5).Height = new GridLength(0, GridUnitType.Absolute);

						break;
					// Power Max offers yellow solid only, made by recolouring the red one-column
					// view yellow.
					case 5:
						labelPopup1Column.Text = "Power Max";

						PopupLedGreenSolidLayout1Column.IsVisible = false;
						PopupLedRedSolidLayout1Column.IsVisible = true;
						PopupLedGreenFlashingLayout.IsVisible = false;
						PopupLedRedGreenFlashingLayout1Column.IsVisible = false;

						PopupLedRedSolidView1Column.SetFlashingStatus(RoundedFlashingBoxView.YellowBox, RoundedFlashingBoxView.LedStatus.On);

						oneColumnPopup = true;

						PopupGrid1Column.HeightRequest = PowerLayout.Height * 6;

						PopupGrid1Column.RowDefinitions.ElementAt(3).Height = new GridLength(0, GridUnitType.Absolute);
						PopupGrid1Column.RowDefinitions.ElementAt(4).Height = new GridLength(25, GridUnitType.Star);
						PopupGrid1Column.RowDefinitions.ElementAt(5).Height = new GridLength(0, GridUnitType.Absolute);

						break;

					default:
						break;
				}

                // The opening fade runs d from 0 to 1 over 500 ms, which leaves the popup fully
                // opaque and the background at half opacity (d / 2 = 0.5). The background is made
                // visible at opacity 0 first so that it does not pop in ahead of the fade.
                if (!oneColumnPopup)
                {
                    PopupLayout.IsEnabled = true;
                    PopupLayout.IsVisible = true;

                    DisableBackgroundLayout.Opacity = 0;
                    DisableBackgroundLayout.IsVisible = true;

					this.Animate("animation_close3", (d) =>
					{
						DisableBackgroundLayout.Opacity = d / 2;
						PopupLayout.Opacity = d;
					}, 0, 1, 1, 500, Easing.Linear, (d, t) => { }, () => false);
                }
                else 
                {
                    // The same fade-in as above, applied to the one-column popup and its
                    // background.
                    PopupLayout1Column.IsEnabled = true;
                    PopupLayout1Column.IsVisible = true;

                    DisableBackgroundLayout1Column.Opacity = 0;
                    DisableBackgroundLayout1Column.IsVisible = true;

					this.Animate("animation_close4", (d) =>
					{
						DisableBackgroundLayout1Column.Opacity = d / 2;
						PopupLayout1Column.Opacity = d;
					}, 0, 1, 1, 500, Easing.Linear, (d, t) => { }, () => false);
                }
            };

			PowerTapLayout.GestureRecognizers.Add(showPopupTapGesture);
			HDDTapLayout.GestureRecognizers.Add(showPopupTapGesture);
			OperTapLayout.GestureRecognizers.Add(showPopupTapGesture);
			WANTapLayout.GestureRecognizers.Add(showPopupTapGesture);
			LANTapLayout.GestureRecognizers.Add(showPopupTapGesture);
			PowerMaxTapLayout.GestureRecognizers.Add(showPopupTapGesture);

			// Handler for the multi-column samples: it copies the tapped sample's Color and
			// flashingStatus onto the main LED at PopupLayout.Position, then ClosePopup rebuilds
			// both lists.
			var ledTapGesture = new TapGestureRecognizer();
			ledTapGesture.Tapped += (object sender, EventArgs e) =>
			{
				var status = ((RoundedFlashingBoxView)sender).flashingStatus;
				var color = ((RoundedFlashingBoxView)sender).Color;

				// There is no default case, so a position outside 0 to 5 changes no LED but still
				// closes the popup.
				switch (PopupLayout.Position)
				{
					case 0:
						BoxView_1.SetFlashingStatus(color, status);
						break;
					case 1:
						BoxView_2.SetFlashingStatus(color, status);
						break;
					case 2:
						BoxView_3.SetFlashingStatus(color, status);
						break;
					case 3:
						BoxView_4.SetFlashingStatus(color, status);
						break;
					case 4:
						BoxView_5.SetFlashingStatus(color, status);
						break;
					case 5:
						BoxView_6.SetFlashingStatus(color, status);
						break;
				}

				ClosePopup();
			};

			var ledTapGesture1Col = new TapGestureRecognizer();
			// Handler for the one-column samples; it routes on the popup title text rather than on
			// the stored position.
			ledTapGesture1Col.Tapped += (object sender, EventArgs e) =>
            {
                var status = ((RoundedFlashingBoxView)sender).flashingStatus;
                var color = ((RoundedFlashingBoxView)sender).Color;

				// The sample sits in a layout that is a child of PopupGrid1Column, so its
				// grandparent is the one checked. Any other sender changes no LED, but the popup
				// still closes and the lists are rebuilt.
				if (((RoundedFlashingBoxView)sender)?.Parent?.Parent == PopupGrid1Column)
				{
					if (labelPopup1Column.Text == "HDD")
					{
						// Copying Color and status alone would lose the red alternate colour, so
						// the red/green sample is applied to the HDD LED explicitly as green
						// flashing with red as the alternate.
						if (sender == PopupLedRedGreenFlashingView1Column)
						{
                            HDDBoxView.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.Flashing, alternateColor: RoundedFlashingBoxView.RedBox);
                        }
						else
                        {
                            HDDBoxView.SetFlashingStatus(color, status);
                        }
					}
                    else if (labelPopup1Column.Text == "Power")
                        PowerBoxView.SetFlashingStatus(color, status);
					else if (labelPopup1Column.Text == "WAN")
						WANBoxView.SetFlashingStatus(color, status);
					else if (labelPopup1Column.Text == "LAN")
                        LANBoxView.SetFlashingStatus(color, status);
					else if (labelPopup1Column.Text == "Power Max")
						PowerMaxBoxView.SetFlashingStatus(color, status);
				}

				// Closing from a sample tap always rebuilds the lists.
				ClosePopup1Column();
            };

			// Each sample is created already in the colour it offers; its solid or flashing state
			// and its size are applied in the first OnAppearing.
			PopupLedBlackView = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.OffBox, Opacity = 1 };
			PopupLedBlackLayout.Children.Add(PopupLedBlackView, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			PopupLedBlackView.GestureRecognizers.Add(ledTapGesture);

			PopupLedGreenSolidView = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.GreenBox, Opacity = 1 };
			PopupLedGreenSolidLayout.Children.Add(PopupLedGreenSolidView, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			PopupLedGreenSolidView.GestureRecognizers.Add(ledTapGesture);
			PopupLedGreenFlashingView = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.GreenBox, Opacity = 1 };
			PopupLedGreenFlashingLayout.Children.Add(PopupLedGreenFlashingView, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			PopupLedGreenFlashingView.GestureRecognizers.Add(ledTapGesture);

			PopupLedBlueSolidView = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.BlueBox, Opacity = 1 };
			PopupLedBlueSolidLayout.Children.Add(PopupLedBlueSolidView, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			PopupLedBlueSolidView.GestureRecognizers.Add(ledTapGesture);
			PopupLedBlueFlashingView = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.BlueBox, Opacity = 1 };
			PopupLedBlueFlashingLayout.Children.Add(PopupLedBlueFlashingView, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			PopupLedBlueFlashingView.GestureRecognizers.Add(ledTapGesture);

			PopupLedRedSolidView = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.RedBox, Opacity = 1 };
			PopupLedRedSolidLayout.Children.Add(PopupLedRedSolidView, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			PopupLedRedSolidView.GestureRecognizers.Add(ledTapGesture);
			PopupLedRedFlashingView = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.RedBox, Opacity = 1 };
			PopupLedRedFlashingLayout.Children.Add(PopupLedRedFlashingView, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			PopupLedRedFlashingView.GestureRecognizers.Add(ledTapGesture);


			// One-column samples get ledTapGesture1Col rather than ledTapGesture, so taps on them
			// route by title instead of by position.
			PopupLedBlackView1Column = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.OffBox, Opacity = 1 };
			PopupLedBlackLayout1Column.Children.Add(PopupLedBlackView1Column, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			PopupLedBlackView1Column.GestureRecognizers.Add(ledTapGesture1Col);

			PopupLedGreenSolidOrFlashingView1Column = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.GreenBox, Opacity = 1 };
			PopupLedGreenSolidLayout1Column.Children.Add(PopupLedGreenSolidOrFlashingView1Column, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			PopupLedGreenSolidOrFlashingView1Column.GestureRecognizers.Add(ledTapGesture1Col);

			PopupLedRedGreenFlashingView1Column = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.GreenBox, Opacity = 1 };
			PopupLedRedGreenFlashingLayout1Column.Children.Add(PopupLedRedGreenFlashingView1Column, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			PopupLedRedGreenFlashingView1Column.GestureRecognizers.Add(ledTapGesture1Col);

			PopupLedRedSolidView1Column = new RoundedFlashingBoxView() { Color = RoundedFlashingBoxView.RedBox, Opacity = 1 };
			PopupLedRedSolidLayout1Column.Children.Add(PopupLedRedSolidView1Column, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
			PopupLedRedSolidView1Column.GestureRecognizers.Add(ledTapGesture1Col);

            // Both popup titles start empty and are filled in by the popup-opening handler.
            labelPopup = new Label { Text = "", TextColor = Xamarin.Forms.Color.White, Scale = sizeFactor, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
			TitlePopupLabelLayout.Children.Add(labelPopup, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            labelPopup1Column = new Label { Text = "", TextColor = Xamarin.Forms.Color.White, Scale = sizeFactor, HorizontalTextAlignment = TextAlignment.Start, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
			TitlePopupLabelLayout1Column.Children.Add(labelPopup1Column, new Xamarin.Forms.Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
        }

		/// <summary>
		/// Returns true when at least one LED pattern allowed for this group matches the current
		/// LEDs. The allowed patterns are the entries of product.leds whose index appears in
		/// element.leds_pos, and each pattern is tested by keywords naming an LED, a colour and a
		/// state.
		/// </summary>
		public bool VerifyFilter(MainXMLHandler.Product product, MainXMLHandler.Group element, RoundedFlashingBoxView[] leds)
        {
            int count = 0;
			// count is incremented inside the predicate, so as ToArray walks product.leds in order
			// it equals each entry's index. With leds_pos {0, 2}, only the first and third entries
			// are kept. The counter is captured, so this depends on the query being run exactly
			// once, right here.
			string[] allowedCombinations = product.leds.Where(led => element.leds_pos.Contains(count++)).ToArray();

            bool verified = false;

            // If there are no allowed patterns, verified stays false and the group is filtered
            // out.
            foreach (string combination in allowedCombinations)
            {
                // AllLedsOff matches only when every LED in leds is Off, and then the method
                // returns at once; otherwise the pattern is skipped without affecting verified.
                if (combination == "AllLedsOff")
                {
                    if (leds.Where(led => led.flashingStatus != RoundedFlashingBoxView.LedStatus.Off).ToArray().Length == 0)
                        return true;

                    continue;
                }

				// A pattern that names none of the keywords checks index 0, the Power LED. Indices
				// follow flashingLeds (2 Oper, 3 WAN, 4 LAN), so a pattern containing "Export"
				// tests the WAN LED.
				int ledIndex = 0;
                // Order matters: the first keyword found wins, so a string containing both
                // "Operation" and "Rec" resolves to 2.
                if (combination.Contains("Operation"))
                    ledIndex = 2;
                else if (combination.Contains("Rec"))
                    ledIndex = 2;
                else if (combination.Contains("Export"))
                    ledIndex = 3;
                else if (combination.Contains("Wifi"))
                    ledIndex = 4;

                // Colour is tested in the order Green, Blue, Red, Orange, Yellow. A string naming several colours
                // matches on the first one whose name appears and whose colour equals the LED's
                // Color.
                bool colorMatch = false;
                // Only the LED's primary Color is compared, so an HDD LED with a red alternate
                // matches a Green pattern but not a Red one.
                if (combination.Contains("Green") && leds[ledIndex].Color == RoundedFlashingBoxView.GreenBox)
                {
					colorMatch = true;
                }
				else if (combination.Contains("Blue") && leds[ledIndex].Color == RoundedFlashingBoxView.BlueBox)
				{
					colorMatch = true;
				}
				else if (combination.Contains("Red") && leds[ledIndex].Color == RoundedFlashingBoxView.RedBox)
				{
					colorMatch = true;
				}
				else if (combination.Contains("Orange") && leds[ledIndex].Color == RoundedFlashingBoxView.OrangeBox)
				{
					colorMatch = true;
				}
				else if (combination.Contains("Yellow") && leds[ledIndex].Color == RoundedFlashingBoxView.YellowBox)
				{
					colorMatch = true;
				}

                // Flashing is tested before Solid, so a pattern containing both words only ever
                // checks for Flashing. For example, "Operation Green Solid" sets verified when the
                // Oper LED is green and On, but not when the same LED is flashing.
                if (colorMatch)
                {
                    if (combination.Contains("Flashing"))
                    {
                        if (leds[ledIndex].flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
							verified = true;
                    }
                    else if (combination.Contains("Solid"))
                    {
                        if(leds[ledIndex].flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                            verified = true;
                    }
                }
            }

            // verified is never reset to false, so a single matching pattern is enough even if
            // later ones fail.
            return verified;
        }

		/// <summary>
		/// Recomputes the fault list from the product's full group list every time, so earlier
		/// filtering never compounds.
		/// </summary>
		public void UpdateFaultList()
		{
			//Keep only the groups that match the current LED states
			var product = App.troubleshootingHandler.products.Where(p => p.product_type == productGroup).FirstOrDefault();
			if (product != null)
			{
				// VerifyFilter is run against flashingLeds, which holds the current state of the
				// six main LEDs.
				var filterTheGroups = product.groups.Where(element => VerifyFilter(product, element, flashingLeds)).ToArray();

				// These flags live on the shared group objects of App.troubleshootingHandler, so
				// every match is reset to 1 before the new first and last are marked. With a
				// single match, both flags end up 0 on the same group.
				foreach (var element in filterTheGroups)
				{
					element.notLast = 1;
					element.notFirst = 1;
				}

                // Guarded because First and Last throw on an empty array.
                if (filterTheGroups.Length > 0)
                {
                    filterTheGroups.First().notFirst = 0;
                    filterTheGroups.Last().notLast = 0;
                }

				SetFaultList(filterTheGroups);
			}
		}

        /// <summary>
        /// Handles a fault tap: it records the group's title and operation_code for
        /// WarrantyCheckPage, then opens the group's step page.
        /// </summary>
        public async void ListViewTapped(object sender, ItemTappedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;
			//If the user is tapping too fast, the background can disappear even though the user doesn't think he tapped on the cell
			if (!backgroundEnabled)
				return;

			backgroundEnabled = false;

			WarrantyCheckPage.issueFromTroubleshooting = ((MainXMLHandler.Group)e.Item).title;
			WarrantyCheckPage.issueCodeFromTroubleshooting = ((MainXMLHandler.Group)e.Item).operation_code;

			// Runs after backgroundEnabled was cleared and the issue recorded, so a true result
			// leaves fault taps blocked until the page next appears.
			if (CheckIfAlreadyTapped())
				return;

			// The steps page receives product_group, the tapped group, the fromRMA flag and
			// main_product_group.
			await Navigation.PushAsync(new TroubleshootingStepsPage(product_group, (MainXMLHandler.Group)e.Item, fromRMA)
			{
				steps_main_product_group = main_product_group
			});
		}

		/// <summary>
		/// Replaces the fault list's items and sets its scroll bar to always show again.
		/// </summary>
		public void SetFaultList(MainXMLHandler.Group[] groups)
		{
			LedsELRecorderTypeListView.ItemsSource = groups;

			LedsELRecorderTypeListView.VerticalIndicator = ScrollBarVisibility.Always;
		}

		/// <summary>
		/// Fades the multi-column popup out and, unless updateLists is false, rebuilds the
		/// description and fault lists straight away without waiting for the fade.
		/// </summary>
		public void ClosePopup(bool updateLists = true)
		{
			// The background starts at 0.5 so that the fade, with d going from 1 to 0 and the
			// background at d / 2, runs smoothly from half opacity down to clear.
			DisableBackgroundLayout.Opacity = 0.5;
			// The last lambda is the repeat argument of Animate, which is called when the 500 ms
			// run ends. It hides and disables the popup and its background, and returns false so
			// the animation does not run again.
			this.Animate("animation_close", (d) =>
			{
				DisableBackgroundLayout.Opacity = d / 2;
				PopupLayout.Opacity = d;
			}, 1, 0, 1, 500, Easing.Linear, (d, t) => { }, () => {
				PopupLayout.IsEnabled = false;
				PopupLayout.IsVisible = false;
				DisableBackgroundLayout.IsVisible = false;
				return false;
			});

			if(updateLists)
			{
				UpdateDescriptionList();
				UpdateFaultList();
			}
		}

		/// <summary>
		/// One-column counterpart of ClosePopup, with the same fade, the same hide-on-finish and
		/// the same list rebuild.
		/// </summary>
		public void ClosePopup1Column(bool updateLists = true)
		{
			DisableBackgroundLayout1Column.Opacity = 0.5;
			this.Animate("animation_close1", (d) =>
			{
				DisableBackgroundLayout1Column.Opacity = d / 2;
				PopupLayout1Column.Opacity = d;
			}, 1, 0, 1, 500, Easing.Linear, (d, t) => { }, () => {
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
		/// Clears the shared animation flags of both this page and FourLedsFilterPage when the page
		/// goes out of view.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
            continueAnimations = false;
			FourLedsFilterPage.continueAnimations = false;
		}

		/// <summary>
		/// Every appearance re-enables fault taps, registers this page as
		/// MainTroubleshootingPage.currentPage and restores the always-visible scroll bars.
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

			// Sizes come from the measured layout heights, which is why this waits for the first
			// appearance instead of running in the constructor. WAN, LAN and Power Max take the
			// Power layout's height.
			if (firstTimeAppearing)
			{
				// Each main LED is made square at its layout's height and reset to Off, so the
				// page opens with every LED off.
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
				WANBoxView.HeightRequest = PowerLayout.Height;
				WANBoxView.CurrentBoxWidth = (int)PowerLayout.Height;
				WANBoxView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);
				WANBoxView.WidthRequest = PowerLayout.Height;
				LANBoxView.HeightRequest = PowerLayout.Height;
				LANBoxView.CurrentBoxWidth = (int)PowerLayout.Height;
				LANBoxView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);
				LANBoxView.WidthRequest = PowerLayout.Height;
				PowerMaxBoxView.HeightRequest = PowerLayout.Height;
				PowerMaxBoxView.CurrentBoxWidth = (int)PowerLayout.Height;
				PowerMaxBoxView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);
				PowerMaxBoxView.WidthRequest = PowerLayout.Height;

                // Popup sizes follow the LED heights: with a 40-unit Oper layout, the multi-column
                // grid is 240 by 360.
                PopupGrid.WidthRequest = OperLayout.Height * 6;
                PopupGrid.HeightRequest = OperLayout.Height * 9;
				// Samples are 1.5 times the Power LED height, so a 40-unit LED gives 60-unit
				// samples, a 240-unit-wide multi-column popup and a 160 by 280 one-column grid.
				// CurrentBoxWidth takes the size truncated to an int.
				double popupLedSize = PowerLayout.Height * 1.5;
				PopupLedBlackView.HeightRequest = popupLedSize;
				PopupLedBlackView.CurrentBoxWidth = (int)popupLedSize;
				PopupLedBlackView.CurrentBoxColor = PopupLedBlackView.Color;
				PopupLedBlackView.WidthRequest = popupLedSize;
				PopupLedBlackView.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);

				PopupGrid1Column.WidthRequest = PowerLayout.Height * 4;
				PopupGrid1Column.HeightRequest = PowerLayout.Height * 7;
				PopupLedBlackView1Column.HeightRequest = popupLedSize;
				PopupLedBlackView1Column.CurrentBoxWidth = (int)popupLedSize;
				PopupLedBlackView1Column.CurrentBoxColor = PopupLedBlackView.Color;
				PopupLedBlackView1Column.WidthRequest = popupLedSize;
				PopupLedBlackView1Column.SetFlashingStatus(RoundedFlashingBoxView.OffBox, RoundedFlashingBoxView.LedStatus.Off);
				PopupLedGreenSolidView.HeightRequest = popupLedSize;
				PopupLedGreenSolidView.CurrentBoxWidth = (int)popupLedSize;
				PopupLedGreenSolidView.CurrentBoxColor = PopupLedGreenSolidView.Color;
				PopupLedGreenSolidView.WidthRequest = popupLedSize;
				PopupLedGreenSolidView.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.On);
				PopupLedGreenSolidOrFlashingView1Column.HeightRequest = popupLedSize;
				PopupLedGreenSolidOrFlashingView1Column.CurrentBoxWidth = (int)popupLedSize;
				PopupLedGreenSolidOrFlashingView1Column.CurrentBoxColor = PopupLedGreenSolidView.Color;
				PopupLedGreenSolidOrFlashingView1Column.WidthRequest = popupLedSize;
				PopupLedGreenSolidOrFlashingView1Column.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.On);
				PopupLedRedGreenFlashingView1Column.HeightRequest = popupLedSize;
				PopupLedRedGreenFlashingView1Column.CurrentBoxWidth = (int)popupLedSize;
				PopupLedRedGreenFlashingView1Column.CurrentBoxColor = PopupLedGreenSolidView.Color;
				PopupLedRedGreenFlashingView1Column.WidthRequest = popupLedSize;
				// The red/green sample flashes green with red as its alternate colour.
				PopupLedRedGreenFlashingView1Column.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.Flashing, alternateColor: RoundedFlashingBoxView.RedBox);
				PopupLedGreenFlashingView.HeightRequest = popupLedSize;
				PopupLedGreenFlashingView.CurrentBoxWidth = (int)popupLedSize;
				PopupLedGreenFlashingView.CurrentBoxColor = PopupLedGreenFlashingView.Color;
				PopupLedGreenFlashingView.WidthRequest = popupLedSize;
				PopupLedGreenFlashingView.SetFlashingStatus(RoundedFlashingBoxView.GreenBox, RoundedFlashingBoxView.LedStatus.Flashing);
				PopupLedBlueSolidView.HeightRequest = popupLedSize;
				PopupLedBlueSolidView.CurrentBoxWidth = (int)popupLedSize;
				PopupLedBlueSolidView.CurrentBoxColor = PopupLedBlueSolidView.Color;
				PopupLedBlueSolidView.WidthRequest = popupLedSize;
				PopupLedBlueSolidView.SetFlashingStatus(RoundedFlashingBoxView.BlueBox, RoundedFlashingBoxView.LedStatus.On);
				PopupLedBlueFlashingView.HeightRequest = popupLedSize;
				PopupLedBlueFlashingView.CurrentBoxWidth = (int)popupLedSize;
				PopupLedBlueFlashingView.CurrentBoxColor = PopupLedBlueFlashingView.Color;
				PopupLedBlueFlashingView.WidthRequest = popupLedSize;
				PopupLedBlueFlashingView.SetFlashingStatus(RoundedFlashingBoxView.BlueBox, RoundedFlashingBoxView.LedStatus.Flashing);
				PopupLedRedSolidView.HeightRequest = popupLedSize;
				PopupLedRedSolidView.CurrentBoxWidth = (int)popupLedSize;
				PopupLedRedSolidView.CurrentBoxColor = PopupLedRedSolidView.Color;
				PopupLedRedSolidView.WidthRequest = popupLedSize;
				PopupLedRedSolidView.SetFlashingStatus(RoundedFlashingBoxView.RedBox, RoundedFlashingBoxView.LedStatus.On);
				PopupLedRedSolidView1Column.HeightRequest = popupLedSize;
				PopupLedRedSolidView1Column.CurrentBoxWidth = (int)popupLedSize;
				PopupLedRedSolidView1Column.CurrentBoxColor = PopupLedRedSolidView.Color;
				PopupLedRedSolidView1Column.WidthRequest = popupLedSize;
				PopupLedRedSolidView1Column.SetFlashingStatus(RoundedFlashingBoxView.RedBox, RoundedFlashingBoxView.LedStatus.On);
				PopupLedRedFlashingView.HeightRequest = popupLedSize;
				PopupLedRedFlashingView.CurrentBoxWidth = (int)popupLedSize;
				PopupLedRedFlashingView.CurrentBoxColor = PopupLedRedFlashingView.Color;
				PopupLedRedFlashingView.WidthRequest = popupLedSize;
				PopupLedRedFlashingView.SetFlashingStatus(RoundedFlashingBoxView.RedBox, RoundedFlashingBoxView.LedStatus.Flashing);
				PopupLayout.WidthRequest = popupLedSize * 4;

				// The first list build happens here, after every LED was set to Off, so the fault
				// list starts out filtered for the all-off state.
				UpdateDescriptionList();
				UpdateFaultList();
			}
			else
			{
				// On later appearances, only LEDs still marked Flashing get the flashing state
				// applied again, after continueAnimations was cleared on disappearing and set
				// again above.
				if (PowerBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
					PowerBoxView.SetFlashingStatus(PowerBoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
				if (HDDBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
					HDDBoxView.SetFlashingStatus(HDDBoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
				if (OperBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
					OperBoxView.SetFlashingStatus(OperBoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
				if (WANBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
					WANBoxView.SetFlashingStatus(WANBoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
				if (LANBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
					LANBoxView.SetFlashingStatus(LANBoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
				if (PowerMaxBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
					PowerMaxBoxView.SetFlashingStatus(PowerMaxBoxView.Color, RoundedFlashingBoxView.LedStatus.Flashing);

				if (PopupLedGreenFlashingView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
					PopupLedGreenFlashingView.SetFlashingStatus(PopupLedGreenFlashingView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
				if (PopupLedBlueFlashingView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
					PopupLedBlueFlashingView.SetFlashingStatus(PopupLedBlueFlashingView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
				if (PopupLedRedFlashingView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
					PopupLedRedFlashingView.SetFlashingStatus(PopupLedRedFlashingView.Color, RoundedFlashingBoxView.LedStatus.Flashing);
			}

			firstTimeAppearing = false;
		}

		/// <summary>
		/// Builds the explanation entries for the current LED pattern, one per recognised LED
		/// state. Colour and state pairs that are not recognised add nothing, so the list can end
		/// up empty.
		/// </summary>
		public void UpdateDescriptionList()
		{
			var listDescription = new List<LedDescriptionClass>();
			// When all six LEDs are off, a single powered-down entry stands in for every per-LED
			// entry.
			if (flashingLeds.Where(led => led.flashingStatus != RoundedFlashingBoxView.LedStatus.Off).ToArray().Length == 0)
			{
				listDescription.Add(new LedDescriptionClass() { title = "All LEDs - Off", description = "System Powered Down" });
			}
			else
			{
                // Power is described only when it is green and solid, the one sample its popup
                // offers.
                if (PowerBoxView.Color == RoundedFlashingBoxView.GreenBox && PowerBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                {
                    listDescription.Add(new LedDescriptionClass() { title = "Power LED - Green Solid", description = "The recorder is powered on" });
                }
                if (HDDBoxView.flashingStatus != RoundedFlashingBoxView.LedStatus.Off)
                {
                    // A set alternate colour is checked first, so the red/green flashing HDD state
                    // is reported whatever the main Color is.
                    if (HDDBoxView.alternateLedColor != null)
                    {
                        listDescription.Add(new LedDescriptionClass() { title = "Hardware Disk Drive LED - Red/Green Flashing", description = "The HDD is performing data recovery." });
                    }
                    else if (HDDBoxView.Color == RoundedFlashingBoxView.GreenBox)
                    {
                        if (HDDBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                        {
                            listDescription.Add(new LedDescriptionClass() { title = "Hardware Disk Drive LED - Green Flashing", description = "The HDD is currently reading/writing data" });
                        }
                    }
                    else if (HDDBoxView.Color == RoundedFlashingBoxView.RedBox)
                    {
                        if (HDDBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                        {
                            listDescription.Add(new LedDescriptionClass() { title = "Hardware Disk Drive LED - Red Solid", description = "An HDD error occurred. Use the Command Client and/or Smart Deploy software to review the health alert and determine a possible resolution" });
                        }
                    }
                }

                if (OperBoxView.flashingStatus != RoundedFlashingBoxView.LedStatus.Off)
                {
                    if (OperBoxView.Color == RoundedFlashingBoxView.GreenBox)
                    {
                        if (OperBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                        {
                            listDescription.Add(new LedDescriptionClass() { title = "Operational LED - Green Solid", description = "The software in the unit is operating correctly, and the unit is powered and running" });
                        }
                    }
                    else if (OperBoxView.Color == RoundedFlashingBoxView.RedBox || OperBoxView.Color == RoundedFlashingBoxView.OrangeBox)
                    {
                        if (OperBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                        {
                            listDescription.Add(new LedDescriptionClass() { title = "Operational LED - Orange Solid", description = "An error has been detected. Use Smart Deploy or Command Client software application to review the health alert and determine a possible resolution" });
                        }
                        else if (OperBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.Flashing)
                        {
                            listDescription.Add(new LedDescriptionClass() { title = "Operational LED - Orange Flashing", description = "The unit is starting up and software is loading" });
                        }
                    }
                }


                if (WANBoxView.flashingStatus != RoundedFlashingBoxView.LedStatus.Off)
                {
                    if (WANBoxView.Color == RoundedFlashingBoxView.RedBox || WANBoxView.Color == RoundedFlashingBoxView.OrangeBox)
                    {
                        if (WANBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                        {
                            listDescription.Add(new LedDescriptionClass() { title = "WAN LED - Orange Solid", description = "Network speed is 1000 Mbps" });
                        }
                    }
                }

                if (LANBoxView.flashingStatus != RoundedFlashingBoxView.LedStatus.Off)
                {
                    if (LANBoxView.Color == RoundedFlashingBoxView.GreenBox)
                    {
                        if (LANBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                        {
                            listDescription.Add(new LedDescriptionClass() { title = "LAN LED - Green Solid", description = "Network speed is 10/100 Mbps" });
                        }
                    }
                }

                if (PowerMaxBoxView.flashingStatus != RoundedFlashingBoxView.LedStatus.Off)
                {
                    if (PowerMaxBoxView.Color == RoundedFlashingBoxView.RedBox || PowerMaxBoxView.Color == RoundedFlashingBoxView.YellowBox)
                    {
                        if (PowerMaxBoxView.flashingStatus == RoundedFlashingBoxView.LedStatus.On)
                        {
                            listDescription.Add(new LedDescriptionClass() { title = "Power Max LED - Yellow Solid", description = "This LED lights up as warning when there are 10 watts left to reach the power budget of the PoE switch" });
                        }
                    }
                }
            }

            // Only the first and last entries have their flags cleared, and the rest keep the
            // values LedDescriptionClass gives them. With a single entry, both flags are cleared
            // on it.
            if (listDescription.Count > 0)
            {
                listDescription.First().notFirst = 0;
                listDescription.Last().notLast = 0;
            }

            DescriptionListView.ItemsSource = listDescription;

			DescriptionListView.VerticalIndicator = ScrollBarVisibility.Always;
		}
	}
}
