// Stand-in plumbing: the online services' shared store. Each store is one JSON file in the cloud
// folder, read and written whole under an exclusive file lock, so every process that uses the
// same cloud folder sees the same backend.
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace Stubs
{
    public static class CloudStore
    {
        /// <summary>Reads the store, lets change edit it, writes it back; all under the lock.</summary>
        public static void Change<T>(string name, Action<T> change) where T : class, new()
        {
            using var file = Open(name);
            var reader = new StreamReader(file);
            string text = reader.ReadToEnd();
            T data = (text.Length == 0 ? null : JsonConvert.DeserializeObject<T>(text)) ?? new T();
            change(data);
            file.SetLength(0);
            file.Position = 0;
            var writer = new StreamWriter(file);
            writer.Write(JsonConvert.SerializeObject(data, Formatting.Indented));
            writer.Flush();
        }

        public static T Read<T>(string name) where T : class, new()
        {
            T data = null;
            Change<T>(name, d => data = d);
            return data;
        }

        private static FileStream Open(string name)
        {
            string path = Path.Combine(Folders.Cloud, name + ".json");
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (attempt < 500)
                {
                    Thread.Sleep(10);
                }
            }
        }
    }
}
