using System;

namespace PritaRo
{
    public enum DeviceFamily { Android, Apple, iOS, MacPC, tablet, Phone, iPhone8PlusBelow, XDesign }

    public static class DeviceUtility
    {
        // This is the Android app: Apple, iOS, desktop and size values never match.
        public static DeviceFamily DeviceFamily => DeviceFamily.Android;

        // RMP recorders (X-Series, EL Series, RideSafe XT) answer on the RMP port and over HTTPS;
        // the others (8000, 9000, X12, RideSafe GT/MT...) over SSH.
        public static bool IsRMPRecorder(string series)
        {
            var s = (series ?? "").ToLower();
            return s.Contains("x-series") || s.Contains("el series") || s.Contains("ridesafe xt");
        }

        public static bool KnownRecorderType(int type) => Enum.IsDefined(typeof(RecorderFamilyType.FamilyType), type);
    }
}
