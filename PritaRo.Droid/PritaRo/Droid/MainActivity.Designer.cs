#pragma warning disable 1591

namespace PritaRo.Droid
{
	using System;
	using System.Linq;

	[global::Android.App.Activity(Label = "GURU", LaunchMode = global::Android.Content.PM.LaunchMode.SingleTask, Icon = "@drawable/icon", MainLauncher = true, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation, WindowSoftInputMode = global::Android.Views.SoftInput.AdjustPan)]
	public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity
	{
		public static global::Android.App.Activity mainActivity;

		public static int cameraCompleted = 0;
		public static int storageCompleted = 0;
		public static int locationCompleted = 0;

		internal const int RequestLocationId = 1;
		internal const int RequestStorageId = 2;
		internal const int RequestCameraId = 3;

		protected override void OnDestroy()
		{
			base.OnDestroy();
			global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
		}


		protected override void OnResume()
		{
			base.OnResume();
		}

		public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
		{
			if(grantResults == null || grantResults.Length == 0)
				return;

			if (Xamarin.Essentials.DeviceInfo.Version.Major >= 13)
			{
				if (permissions.Where(p => p.Equals(global::Android.Manifest.Permission.WriteExternalStorage)).Any() ||
					permissions.Where(p => p.Equals(global::Android.Manifest.Permission.ReadExternalStorage)).Any())
				{
					var writeIndex = Array.IndexOf(permissions, global::Android.Manifest.Permission.WriteExternalStorage);
					var readIndex = Array.IndexOf(permissions, global::Android.Manifest.Permission.ReadExternalStorage);

					if(writeIndex != -1 && writeIndex < permissions.Length)
						grantResults[writeIndex] = Android.Content.PM.Permission.Granted;

					if(readIndex != -1 && readIndex < permissions.Length)
						grantResults[readIndex] = Android.Content.PM.Permission.Granted;
				}
			}

			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			switch (requestCode)
			{
				case RequestLocationId:
					{
						if (grantResults[0] == global::Android.Content.PM.Permission.Granted) {
							locationCompleted = 1;
						} else {
							locationCompleted = -1;
						}
					}
					break;
				case RequestCameraId:
					{
						if (grantResults[0] == global::Android.Content.PM.Permission.Granted) {
							cameraCompleted = 1;
						} else {
							cameraCompleted = -1;
						}
					}
					break;
				case RequestStorageId:
					{
						if (grantResults[0] == global::Android.Content.PM.Permission.Granted) {
							storageCompleted = 1;
						} else {
							storageCompleted = -1;
						}
					}
					break;
			}
		}
		

		protected override void OnCreate(global::Android.OS.Bundle bundle)
		{
            System.Net.ServicePointManager.DnsRefreshTimeout = 0;

			base.OnCreate(bundle);

			Xamarin.Forms.Forms.Init(this, bundle);
			Xamarin.FormsMaps.Init(this, bundle);
			Xamarin.Essentials.Platform.Init(this, bundle);
			Acr.UserDialogs.UserDialogs.Init(() => this);

			if (Android.OS.Build.VERSION.SdkInt <= Android.OS.BuildVersionCodes.Kitkat)
			{
				Android.Gms.Security.ProviderInstaller.InstallIfNeeded(ApplicationContext);
			}

			mainActivity = this;

			this.RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;

			ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);

			global::Xamarin.Forms.DependencyService.Register<global::Android.Widget.MediaController>();

			global::Android.Util.DisplayMetrics displayMetrics = new global::Android.Util.DisplayMetrics();
			WindowManager.DefaultDisplay.GetRealMetrics(displayMetrics);
			App.DeviceScreenWidth = displayMetrics.WidthPixels;
			App.DeviceScreenSize = (int) (displayMetrics.WidthPixels / displayMetrics.Density);

			Xamarin.Facebook.FacebookSdk.SdkInitialize (this);

			LoadApplication(new App());
	  	}
	}
}
#pragma warning restore 1591
