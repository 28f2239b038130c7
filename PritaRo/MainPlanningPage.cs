/*
 * Builds a wrapping carousel page from an embedded CSV whose rows, after a header, give an image
 * file, a caption, a description resource file and a method name. Only three frames (previous,
 * current, next) exist in a horizontal scroll view three screens wide. When the user settles on an
 * edge frame, the scroll handler moves the index, rewrites the frame images and captions, and
 * snaps back to the middle frame, so any number of items cycle through three views. Dots show and
 * set the current item, and `oldPage` is the index shared by the dot taps and the scroll handler.
 * The launch button stores the current row's method name and calls that method by reflection.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Reflection;

namespace PritaRo
{
	public class MainPlanningPage : CustomContentPage
	{
		/// <summary>
		/// One list view per CSV row; its `Length` serves as the item count in the scroll and dot
		/// handlers.
		/// </summary>
		public CustomListView [] listView;
		CustomScrollView scrollView;
		DotImage [] dots;
		/// <summary>
		/// Read only by the constructor, before any caller can assign it, so the initial frame
		/// choice and lit dot use 0.
		/// </summary>
		public int initialPosProduct;
		/// <summary>
		/// Overwritten with 3 before the scroll view reads it, to match the three frames.
		/// </summary>
		int PagesNumber = 2;
		double screenWidth;

		CustomLabel description;

		/// <summary>
		/// Parallel to the rows of `listMainPlanningPageIndex`: entry i holds row i's description
		/// text and method name.
		/// </summary>
		string [] descriptionText;
		string [] functionName;

		/// <summary>
		/// Each entry has four columns: [0] image file, [1] caption, [2] description resource file
		/// name, [3] name of a method on this class.
		/// </summary>
		string[][] listMainPlanningPageIndex;
		/// <summary>
		/// Slot 0 is the previous item's frame, slot 1 the current one and slot 2 the next; the
		/// handlers change these sources instead of moving frames.
		/// </summary>
		Image [] frameImages = new Image[3];
		Label [] frameLabels = new Label[3];

		MainPageScrollFrame[] scrollFrameArray;
		CustomButton launchButton;

		public MainPlanningPage(double screenSize, double screenWidth)
		{
			this.screenWidth = screenWidth;
			var assembly = typeof(MainPlanningPage).GetTypeInfo().Assembly;

			var str = "";

			using (var file = new StreamReader (assembly.GetManifestResourceStream ("PritaRo.DataFiles.PlanningPage.Items.csv")))
			    str = file.ReadToEnd ();
			// Lines are split on `Environment.NewLine`, so the resource's line endings must match
			// it. Any line with fewer than four comma fields, including an empty trailing line,
			// throws `IndexOutOfRangeException` when `ToArray` runs.
			var lines = str.Split (new [] {Environment.NewLine}, StringSplitOptions.None);

			// `Skip(1)` drops the header row.
			listMainPlanningPageIndex = lines
				.Skip (1)
				.Select (line => new {
					line,
					element = line.Split (',')
				}).Select (a => new [] {
					a.element [0],
					a.element [1],
					a.element [2],
					a.element [3],
				}).ToArray ();
			
			descriptionText = new string[listMainPlanningPageIndex.Length];
			functionName = new string[listMainPlanningPageIndex.Length];

			// Only each template's list view is kept; the array length fixes the item count.
			var mainPlanningPageGrid = new MainPageListTemplate[listMainPlanningPageIndex.Length];
			listView = new CustomListView[listMainPlanningPageIndex.Length];
			for (int i = 0; i < listMainPlanningPageIndex.Length; i++) {
				mainPlanningPageGrid [i] = new MainPageListTemplate ();
				listView [i] = mainPlanningPageGrid [i].GetListView ();
			}

			int index = 0;
			foreach (var s in listMainPlanningPageIndex) {
				// Column 2 names a sibling resource whose whole text becomes that item's
				// description.
				var realName = "PritaRo.DataFiles.PlanningPage." + s [2];
				using (var file = new StreamReader (assembly.GetManifestResourceStream (realName)))
					str = file.ReadToEnd ();
				descriptionText [index] = str;
				functionName [index] = s [3];
				index++;
			}

			var recog = new TapGestureRecognizer ();
			recog.Tapped += recog_Tapped;

			var recog1 = new TapGestureRecognizer ();
			recog1.Tapped += recog1_Tapped;

			var recog2 = new TapGestureRecognizer ();
			recog2.Tapped += recog2_Tapped;



			var secondSl = new StackLayout ();
			secondSl.Spacing = 0;
			secondSl.VerticalOptions = LayoutOptions.FillAndExpand;
			secondSl.HorizontalOptions = LayoutOptions.FillAndExpand;
			secondSl.Orientation = StackOrientation.Horizontal;
			secondSl.Padding = 0;
			// Three screens wide so the frames sit at X = 0, screenWidth and 2 * screenWidth.
			secondSl.WidthRequest = screenWidth * 3;

			var scroll = secondSl;
			scrollFrameArray = new MainPageScrollFrame[listMainPlanningPageIndex.Length];
			int posImage = initialPosProduct;
			// Neighbours wrap around: with 5 items and posImage 0, prev is 4 and next is 1.
			var prev = posImage >= 1 ? posImage - 1 : listMainPlanningPageIndex.Length - 1;
			var next = posImage <= listMainPlanningPageIndex.Length - 2 ? posImage + 1 : 0;
			MainPageScrollFrame[] frameArray = new MainPageScrollFrame[3];
			for (int i = 0; i < listMainPlanningPageIndex.Length; i++) {
				var name = ImagesUtility.GetImageFullPath (listMainPlanningPageIndex [i] [0]);
				// Only these three frames load their images at creation.
				bool shouldLoad = (i == next || i == prev || i == posImage);
				scrollFrameArray [i] = new MainPageScrollFrame (name, recog1, listMainPlanningPageIndex [i] [1], shouldLoad){WidthRequest = screenSize};
				// Each of the three items goes to its slot: 1 for the current, 2 for the next and
				// 0 for the previous.
				if (i == next || i == prev || i == posImage) {
					int index1 = 0;
					if (i == posImage) {
						index1 = 1;
					} else if (i == next) {
						index1 = 2;
					}
					frameArray[index1] = scrollFrameArray [i];
					frameImages [index1] = scrollFrameArray [i].GetImage ();
					frameLabels [index1] = scrollFrameArray [i].GetLabel ();
				}
			}
			// Added in slot order, so the current item's frame sits at X = screenWidth, where
			// `OnAppearing` scrolls.
			foreach (var frame in frameArray) {
				scroll.Children.Add (frame);
			}

			PagesNumber = 3;

			scrollView = new CustomScrollView {
				Content = scroll,
				Orientation = ScrollOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Position = new Point (0, 0),
				Padding = 0,
				AnimateScroll = true,
				Pages = PagesNumber
			};

			// While `oldPage` is still -1, the scroll handler uses `StartingPage` as the current
			// index.
			scrollView.StartingPage = 0;
			scrollView.AnimateScroll = true;
			scrollView.Scrolled += ScrollView_Scrolled;

			var points = new StackLayout ();
			points.VerticalOptions = LayoutOptions.CenterAndExpand;
			points.HorizontalOptions = LayoutOptions.CenterAndExpand;
			points.Orientation = StackOrientation.Horizontal;

			var pointsLayout = points;
			dots = new DotImage[listMainPlanningPageIndex.Count ()];
			for (int i = 0; i < listMainPlanningPageIndex.Count (); i++) {
				dots [i] = new DotImage (ImagesUtility.GetImageFullPath ("doton.png"), ImagesUtility.GetImageFullPath ("dotoff.png"));
				dots [i].StatusOn = (i == initialPosProduct);
				dots [i].id = i;

				var tapped = new TapGestureRecognizer ();
				dots [i].GestureRecognizers.Add (tapped);
				// Jumps straight to the tapped item: lights only its dot, sets `oldPage`, and
				// refills all three slots with wrapped neighbours without scrolling. This works
				// because the view already rests on the middle frame.
				tapped.Tapped += (object sender, EventArgs e) => {
					var length = listView.Length;
					var img = (DotImage)sender;
					foreach (var d in dots) {
						if (d.id == img.id) {
							d.StatusOn = true;
						} else {
							d.StatusOn = false;
						}
					}
					var index1 = img.id;
					// Later scroll rotations start from the tapped index.
					oldPage = index1;
					var pPage = oldPage > 0 ? oldPage - 1 : length - 1;
					var nPage = oldPage < length - 1 ? oldPage + 1 : 0;
					frameImages[0].Source = ImageSource.FromFile (ImagesUtility.GetImageFullPath(listMainPlanningPageIndex [pPage] [0]));
					frameImages [1].Source = ImageSource.FromFile (ImagesUtility.GetImageFullPath (listMainPlanningPageIndex [oldPage] [0]));
					frameImages [2].Source = ImageSource.FromFile (ImagesUtility.GetImageFullPath (listMainPlanningPageIndex [nPage] [0]));
					frameLabels [0].Text = listMainPlanningPageIndex [pPage] [1];
					frameLabels [1].Text = listMainPlanningPageIndex [oldPage] [1];
					frameLabels [2].Text = listMainPlanningPageIndex [nPage] [1];
					description.Text = descriptionText [oldPage];
					launchButton.FunctionName = functionName [oldPage];
					description.IsVisible = true;
					launchButton.IsVisible = true;
				};
				pointsLayout.Children.Add (dots [i]);
			}

			var gr = new Grid ();
			RowDefinitionCollection rdc = new RowDefinitionCollection ();
			var rd1 = new RowDefinition ();
			var rd2 = new RowDefinition ();
			var rd3 = new RowDefinition ();
			var rd4 = new RowDefinition ();
			var rd5 = new RowDefinition ();
			// Absolute heights for the rows filled below: title, carousel, dots, launch button and
			// description.
			rd1.Height = new GridLength (15, GridUnitType.Absolute);
			rd2.Height = new GridLength (35, GridUnitType.Absolute);
			rd3.Height = new GridLength (5, GridUnitType.Absolute);
			rd4.Height = new GridLength (10, GridUnitType.Absolute);
			rd5.Height = new GridLength (35, GridUnitType.Absolute);
			rdc.Add (rd1);
			rdc.Add (rd2);
			rdc.Add (rd3);
			rdc.Add (rd4);
			rdc.Add (rd5);
			gr.RowDefinitions = rdc;

			var titleImage = new Image ();
			titleImage.Source = ImageSource.FromFile (ImagesUtility.GetImageFullPath ("guru_title.png"));
			titleImage.HorizontalOptions = LayoutOptions.FillAndExpand;
			titleImage.VerticalOptions = LayoutOptions.FillAndExpand;
			titleImage.BackgroundColor = Color.Transparent;

			var abs = new AbsoluteLayout ();
			// Proportional rectangle: the title image starts at 20% of the width and spans the
			// remaining 80% and the full height.
			abs.Children.Add (titleImage, new Rectangle (0.2, 0, 0.8, 1), AbsoluteLayoutFlags.All);
			abs.BackgroundColor = Color.FromRgb (172, 202, 226);

			// Starts on row 0's method and description, matching the first `oldPage` value the
			// scroll handler takes from `StartingPage`.
			launchButton = new CustomButton () {
				Text = "Launch",
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				FunctionName = functionName [0],
			};
			launchButton.Clicked += LaunchButton_Clicked;

			var descriptionLayout = new StackLayout ();
			descriptionLayout.Padding = 10;
			descriptionLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
			descriptionLayout.Orientation = StackOrientation.Vertical;
			descriptionLayout.VerticalOptions = LayoutOptions.FillAndExpand;
			descriptionLayout.BackgroundColor = Color.Transparent;

			description = new CustomLabel ();
			description.TextColor = Color.White;
			description.Text = descriptionText [0];
			description.HorizontalOptions = LayoutOptions.FillAndExpand;
			description.VerticalOptions = LayoutOptions.FillAndExpand;
			description.HorizontalTextAlignment = TextAlignment.Center;
			description.MaxLines = 5;

			// On Apple devices the description font is scaled to 0.8 on phones and 1.5 on tablets;
			// other platforms keep the default size.
			if (DeviceUtility.DeviceFamily == DeviceFamily.Apple) {
				if (!DependencyService.Get<IDeviceInfoService> ().IsTablet()) {
					description.FontSize = description.FontSize * 0.8;
				} else {
					description.FontSize = description.FontSize * 1.5;
				}
			}

			descriptionLayout.Children.Add (description);

			// Adds 15 to the grid's top margin on that device type.
			if (DependencyService.Get<IDeviceInfoService>().IsIphoneX()) {
				gr.Margin = new Thickness (gr.Margin.Left, gr.Margin.Top + 15, gr.Margin.Right, gr.Margin.Bottom);
			}

			gr.Children.Add (abs, 0, 0);
			gr.Children.Add (scrollView, 0, 1);
			gr.Children.Add (points, 0, 2);
			gr.Children.Add (launchButton, 0, 3);
			gr.Children.Add (descriptionLayout, 0, 4);

			Content = gr;
		}

		/// <summary>
		/// Launch targets are found by name from CSV column 3, so they must stay public,
		/// parameterless and spelled exactly as in the file. Each returns without navigating when
		/// `CheckIfAlreadyTapped` returns true.
		/// </summary>
		public void DesignToolFunction()
		{
			if (CheckIfAlreadyTapped ())
				return;
			
			Navigation.PushAsync (new SystemDesignToolMainPage (){ disablePrev = true });
		}

		public void RetailSolutionFunction() {
			if (CheckIfAlreadyTapped ())
				return;
			// Opens a web page with a fixed title and address.
			Navigation.PushAsync (new GenericWebPageNoRotation ("Retail Solution", "https://www.vendor.example/solutions/retail/build-your-solution.aspx"));
		}

		public void BankingSolutionFunction() {
			if (CheckIfAlreadyTapped ())
				return;
			Navigation.PushAsync (new GenericWebPageNoRotation ("Financial Solution", "https://www.vendor.example/solutions/financial/build-your-solution.aspx"));
		}

		public void ThirdPartyFunction() {
			if (CheckIfAlreadyTapped ())
				return;
			Navigation.PushAsync (new GenericWebPageNoRotation ("Third-Party Support", "https://www.vendor.example/partners/integrations/integration-partners.aspx"));
		}


		/// <summary>
		/// Last offset handled; a repeated event with the same X is ignored.
		/// </summary>
		double lastArgX = -1;
		bool firstTimeScrolled = true;
		/// <summary>
		/// Set just before a programmatic snap to the middle frame, so the `Scrolled` event it
		/// causes is swallowed once.
		/// </summary>
		bool disableScroll = false;
		/// <summary>
		/// Index of the item in the middle frame; -1 until the first settled scroll or dot tap.
		/// </summary>
		int oldPage = -1;
		bool firstTimeDisableAnimation = true;

		/// <summary>
		/// Treats an X offset that is a whole multiple of `screenWidth` as settled on a frame and
		/// anything else as mid-drag. Settling on frame 1 only refreshes the UI. Settling on frame
		/// 0 or 2 rotates the index, refills the slots and snaps back to frame 1.
		/// </summary>
		private async void ScrollView_Scrolled (ScrollView arg1, Rectangle arg2)
		{
			// After the page appears, events exactly on a page boundary are forced back to the
			// middle frame. The first event between boundaries, a real drag, clears the flag and
			// is processed normally.
			if (disableScrollView)
			{
				if (arg2.X % screenWidth != 0) {
					disableScrollView = false;
					scrollView.DisableTemporaryScroll = false;
				} else {
					scrollView.DisableTemporaryScroll = true;
					scrollView.Position = new Point (1 * screenWidth, 0);
					return;
				}
			}
			var length = listView.Length;
			if (this.disableScroll) {
				this.scrollView.AnimateScroll = true;
				this.disableScroll = false;
				return;
			}
			if (this.lastArgX == arg2.X) {
				return;
			}
			// Ignores the initial event at X = 0 when the scroll view starts on a later page.
			if (this.firstTimeScrolled && arg2.X == 0 && this.scrollView.StartingPage > 0) {
				firstTimeScrolled = false;
				return;
			}

			firstTimeScrolled = false;

			lastArgX = arg2.X;

			if (arg2.X % screenWidth == 0) {
				// Back on the middle frame with no index change: restore the description, button
				// and dot for `oldPage`.
				if (arg2.X / screenWidth == 1) {
					if (oldPage == -1)
					{
						oldPage = scrollView.StartingPage;
					}
					description.Text = descriptionText [oldPage];
					launchButton.FunctionName = functionName [oldPage];
					description.IsVisible = true;
					dots [oldPage].StatusOn = true;
					for (var i = 0; i < length; i++) {
						if (dots [i].StatusOn && oldPage != i) {
							dots [i].StatusOn = false;
						}
					}

					// On Apple devices the button is shown only after a 200 ms delay.
					if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
						await Task.Run (async () => {
							await Task.Delay(200);
						});
					launchButton.IsVisible = true;
				} else {
					// Frame 2 (X / screenWidth == 2) means the user moved forward; frame 0 means
					// backward. For example, with 4 items and `oldPage` 3, moving forward gives 4,
					// which wraps to 0, with prevPage 3 and nextPage 1.
					bool addPage = false;
					if (arg2.X / screenWidth == 2) {
						addPage = true;
					}
					var actualPage = scrollView.StartingPage;
					if (oldPage == -1)
					{
						oldPage = scrollView.StartingPage;
					}
					if (oldPage != -1) {
						if (addPage) {
							actualPage = oldPage + 1;
						} else {
							actualPage = oldPage - 1;
						}
					}
					if (addPage) {
						if (actualPage >= length) {
							actualPage = 0;
						}
						oldPage = actualPage;
					} else {
						if (actualPage < 0) {
							actualPage = length - 1;
						}
						oldPage = actualPage;
					}
					launchButton.FunctionName = functionName [oldPage];
					description.Text = descriptionText [oldPage];
					description.IsVisible = true;
					dots [oldPage].StatusOn = true;
					for (var i = 0; i < length; i++) {
						if (dots [i].StatusOn && oldPage != i) {
							dots [i].StatusOn = false;
						}
					}
					var prevPage = actualPage > 0 ? actualPage - 1 : length - 1;
					var nextPage = actualPage < length - 1 ? actualPage + 1 : 0;
					// Before the snap, the middle slot gets the new current item and the slot
					// behind it gets the item just left. Jumping to X = screenWidth therefore
					// shows the same picture the user is looking at.
					if (addPage) {
						frameImages [0].Source = ImageSource.FromFile (ImagesUtility.GetImageFullPath (listMainPlanningPageIndex [prevPage] [0]));
						frameImages [1].Source = ImageSource.FromFile (ImagesUtility.GetImageFullPath (listMainPlanningPageIndex [actualPage] [0]));
						frameLabels [0].Text = listMainPlanningPageIndex [prevPage] [1];
						frameLabels [1].Text = listMainPlanningPageIndex [actualPage] [1];
					} else {
						frameImages [2].Source = ImageSource.FromFile (ImagesUtility.GetImageFullPath (listMainPlanningPageIndex [nextPage] [0]));
						frameImages [1].Source = ImageSource.FromFile (ImagesUtility.GetImageFullPath (listMainPlanningPageIndex [actualPage] [0]));
						frameLabels [2].Text = listMainPlanningPageIndex [nextPage] [1];
						frameLabels [1].Text = listMainPlanningPageIndex [actualPage] [1];
					}
					// Polls every 100 ms until the middle image finishes loading, so the snap does
					// not reveal an empty or stale frame.
					await Task.Run (async () => {
						while (frameImages [1].IsLoading) {
							await Task.Delay (100);
						}
					});
					// Both flags are set before `Position` changes, so the `Scrolled` event caused
					// by the snap returns early.
					scrollView.DisableTemporaryScroll = true;
					this.disableScroll = true;
					scrollView.Position = new Point (1 * screenWidth, 0);

					// Only after the snap, when it is off screen, is the frame the user landed on
					// refilled with the next neighbour, or the previous one when going back.
					if (addPage) {
						frameImages [2].Source = ImageSource.FromFile (ImagesUtility.GetImageFullPath (listMainPlanningPageIndex [nextPage] [0]));
						frameLabels [2].Text = listMainPlanningPageIndex [nextPage] [1];
					} else {
						frameImages [0].Source = ImageSource.FromFile (ImagesUtility.GetImageFullPath (listMainPlanningPageIndex [prevPage] [0]));
						frameLabels [0].Text = listMainPlanningPageIndex [prevPage] [1];
					}
					launchButton.IsVisible = true;
				}
			} else {
				// Mid-drag: hide the description and button and turn off every dot until the
				// scroll settles.
				this.scrollView.AnimateScroll = true;
				description.IsVisible = false;
				description.Text = "";
				launchButton.IsVisible = false;
				foreach (var d in dots) {
					d.StatusOn = false;
				}
			}
		}

		void recog1_Tapped (object sender, EventArgs e)
		{
		}

		void recog_Tapped (object sender, EventArgs e)
		{
		}

		void recog2_Tapped (object sender, EventArgs e)
		{
		}
		bool firstTimeAppearing = true;
		bool disableScrollView = false;

		/// <summary>
		/// On the first appearance, widens the launch button to 1.2 times its measured width and
		/// moves to the middle frame. On every appearance it re-arms the boundary snapping in the
		/// scroll handler.
		/// </summary>
		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			if (firstTimeAppearing) {
				var width = launchButton.Width;
				width *= 1.2;
				launchButton.WidthRequest = width;
				scrollView.Position = new Point (1 * screenWidth, 0);
			}
			disableScrollView = true;
			firstTimeAppearing = false;
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
		}

		void LaunchButton_Clicked (object sender, EventArgs e)
		{
			// Looks up a public parameterless method named by the current row's column 3. If no
			// match is found, nothing happens; an exception thrown inside the method surfaces
			// wrapped in `TargetInvocationException`.
			var method = typeof (MainPlanningPage).GetRuntimeMethod (launchButton.FunctionName, new Type[0]);
			if (method != null)
				method.Invoke (this, new object[0]);
		}
	}
}
