// Stand-in for the Android device the app runs on: what a phone would report (Wi-Fi, GPS, camera,
// SDK level, folders) comes from environment settings, and what the app hands to other apps
// (e-mail, a PDF to view, a URL, the clipboard, the settings screen) is written to an outbox folder
// and printed, so a run shows what was sent.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace StandIn
{
    public static class DeviceSettings
    {
        static string Env(string name) => System.Environment.GetEnvironmentVariable(name);

        /// <summary>PRITARO_WIFI_SSID: the network the phone is joined to; unset means no Wi-Fi.</summary>
        public static string WifiSsid => Env("PRITARO_WIFI_SSID") ?? "";

        /// <summary>PRITARO_SDK_INT: the Android API level (33 by default).</summary>
        public static int SdkInt => int.TryParse(Env("PRITARO_SDK_INT"), out var v) ? v : 33;

        /// <summary>PRITARO_SCAN_TEXT: what the camera's QR scanner sees; unset means the scan is cancelled.</summary>
        public static string ScanText => Env("PRITARO_SCAN_TEXT") ?? "";

        /// <summary>PRITARO_GPS: "latitude,longitude"; unset means no position fix.</summary>
        public static bool TryGetPosition(out double latitude, out double longitude)
        {
            latitude = longitude = 0;
            var parts = (Env("PRITARO_GPS") ?? "").Split(',');
            return parts.Length == 2
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude);
        }

        /// <summary>PRITARO_SCREEN: "widthPixels,density" (1080,2.625 by default, a phone).</summary>
        public static int ScreenWidthPixels => int.Parse(Screen()[0], CultureInfo.InvariantCulture);
        public static float ScreenDensity => float.Parse(Screen()[1], CultureInfo.InvariantCulture);
        static string[] Screen() => (Env("PRITARO_SCREEN") ?? "1080,2.625").Split(',');

        /// <summary>PRITARO_DATA_DIR: the app's private storage (a folder under the temp folder by default).</summary>
        public static string DataDir => Folder(Env("PRITARO_DATA_DIR") ?? Path.Combine(Path.GetTempPath(), "pritaro-device"));

        /// <summary>PRITARO_OUTBOX: where what the app hands to other apps is written (DataDir/outbox by default).</summary>
        public static string OutboxDir => Folder(Env("PRITARO_OUTBOX") ?? Path.Combine(DataDir, "outbox"));

        /// <summary>The app's packaged assets (the Assets folder beside the program).</summary>
        public static string AssetsDir => Path.Combine(AppContext.BaseDirectory, "Assets");

        static string Folder(string path) { Directory.CreateDirectory(path); return path; }
    }

    public static class Outbox
    {
        static int counter;

        /// <summary>
        /// Writes one item that the app handed to another app: a text file named after its kind
        /// holding the text, and a copy of each attached file beside it. Returns the text file's path.
        /// </summary>
        public static string Send(string kind, string text, params string[] attachments)
        {
            var n = Interlocked.Increment(ref counter);
            var stem = Path.Combine(DeviceSettings.OutboxDir, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{n:D3}-{kind}");
            foreach (var attachment in attachments ?? Array.Empty<string>())
                if (attachment != null && File.Exists(attachment))
                    File.Copy(attachment, stem + "-" + Path.GetFileName(attachment), true);
            // The text file comes last, moved in whole, so a reader that finds it finds the item whole.
            File.WriteAllText(stem + ".part", text ?? "");
            File.Move(stem + ".part", stem + ".txt");
            Log.Print($"outbox {kind}: {(text ?? "").Replace('\n', ' ')}" + (attachments?.Length > 0 ? " [" + string.Join(", ", attachments) + "]" : ""));
            return stem + ".txt";
        }
    }

    public static class Log
    {
        /// <summary>Each page that appears, each alert and each outbox item is printed on one line.</summary>
        public static event Action<string> Printed;

        public static void Print(string line)
        {
            Console.WriteLine("[android] " + line);
            Printed?.Invoke(line);
        }
    }
}
