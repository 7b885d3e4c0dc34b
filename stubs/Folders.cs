// Stand-in plumbing: the two data folders the stand-ins keep their state in.
// Device folder (THEATER_DEVICE_DIR, default ./data/device): PlayerPrefs, the sign-in session
// token, files an avatar saves. Cloud folder (THEATER_CLOUD_DIR, default ./data/cloud): the
// stand-in services' shared store. Two processes with their own device folders and one cloud
// folder are two players on one backend.
using System;
using System.IO;

namespace Stubs
{
    public static class Folders
    {
        private static string device, cloud;

        public static string Device
        {
            get => device ??= Make(Environment.GetEnvironmentVariable("THEATER_DEVICE_DIR") ?? Path.Combine("data", "device"));
            set => device = Make(value);
        }

        public static string Cloud
        {
            get => cloud ??= Make(Environment.GetEnvironmentVariable("THEATER_CLOUD_DIR") ?? Path.Combine("data", "cloud"));
            set => cloud = Make(value);
        }

        private static string Make(string path)
        {
            path = Path.GetFullPath(path);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
