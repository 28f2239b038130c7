using System.Collections.Generic;
using Xamarin.Forms;

namespace PritaRo
{
    /// <summary>
    /// The recorder Wi-Fi wizard: its steps are the carousel's pages, chained by their arrows.
    /// Connecting: a warning (front-panel Wi-Fi button, or dongle / unknown), then the serial step;
    /// where GURU can't join the recorder network itself (Apple, Android 10 and later), the
    /// Settings, static address (recorders other than RMP) and verify steps follow once the serial
    /// is valid. Disconnecting: the Wi-Fi off warning, then the Internet check.
    /// </summary>
    public class ConnectionWizardMainPage : CarouselPage
    {
        public string NVRSeries { get; set; }
        public bool? UseWifiDongle;
        readonly List<CustomWizardPage> steps = new List<CustomWizardPage>();
        readonly int shown;

        public ConnectionWizardMainPage(bool connect, string series, bool? useWifiDongle)
        {
            Title = "Connection Wizard";
            NVRSeries = series;
            UseWifiDongle = useWifiDongle;
            if (!connect)
            {
                steps.Add(new PlugInDongleWarningPage(true, this));
                steps.Add(new ConnectionUnplugPage(this));
            }
            else
            {
                steps.Add(useWifiDongle == false ? new PowerOnWarning2Page(this) : new PlugInDongleWarningPage(false, this));
                steps.Add(new ConnectionWizardFirstPage(this));
                if (DeviceUtility.DeviceFamily == DeviceFamily.Apple || DependencyService.Get<IDeviceInfoService>().GetAndroidVersion() >= 29)
                {
                    steps.Add(new ConnectionWizardSecondPage(this));
                    if (!DeviceUtility.IsRMPRecorder(series))
                        steps.Add(new ConnectionWizardThirdPage(this));
                    steps.Add(new ConnectionWizardLastPage(this));
                }
            }
            for (int i = 0; i < steps.Count; i++)
                steps[i].SetArrows(i > 0 ? steps[i - 1] : null, i + 1 < steps.Count ? steps[i + 1] : null);
            shown = connect ? 2 : steps.Count;
            for (int i = 0; i < shown; i++)
                Children.Add(steps[i]);

            CurrentPageChanged += async (sender, e) =>
            {
                var step = (CustomWizardPage)CurrentPage;
                // On Android the step's OnAppearing does this setup, with its Android texts, before the serial check.
                if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                    step.SendAppearing();
                else
                    ((IWizardPage)step).BeforeAppearing();
                step.ShowClickHere();
                await step.CheckSerial();
            };
        }

        /// <summary>
        /// Shows the steps after the serial step when the serial is valid, and hides them otherwise.
        /// </summary>
        public void SetPluginPages(bool show)
        {
            for (int i = shown; i < steps.Count; i++)
            {
                if (show && !Children.Contains(steps[i]))
                    Children.Add(steps[i]);
                else if (!show)
                    Children.Remove(steps[i]);
            }
        }
    }
}
