// Stand-in for Android.OS: the SDK level and data folder of the device stand-in; killing the process ends the main loop.
namespace Android.OS
{
    public enum BuildVersionCodes { Kitkat = 19, Lollipop = 21 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)StandIn.DeviceSettings.SdkInt;
        }
    }

    public static class Environment
    {
        public static Java.IO.File DataDirectory => new Java.IO.File(StandIn.DeviceSettings.DataDir);
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
                StandIn.MainLoop.Quit();
        }
    }
}
