using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace BrareRio.Analysis.UI
{
    /// <summary>
    /// Keeps a user's settings object in the application data folder, one file per application
    /// and key.
    /// </summary>
    public static class AppDataSerializer
    {
        private static string settingsPath(string application, string key)
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BrareRio", application, key + ".settings");

        /// <summary>The stored settings, or the type's default when none are stored or they cannot be read.</summary>
        public static T ReadSettings<T>(string application, string key) where T : class
        {
            string path = settingsPath(application, key);
            if (!File.Exists(path))
                return default(T);
            try
            {
                using (FileStream stream = File.OpenRead(path))
                    return new BinaryFormatter().Deserialize(stream) as T;
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public static void WriteSettings<T>(T settings, string application, string key)
        {
            string path = settingsPath(application, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
                new BinaryFormatter().Serialize(stream, settings);
        }
    }
}
