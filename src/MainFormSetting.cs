using System;
using System.IO;
using System.Xml.Serialization;

namespace PlateSepaOutCS
{
    /// <summary>
    /// Settings of the dialog, kept as XML in the user's application-data folder.
    /// </summary>
    public class MainFormSetting
    {
        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PlateSepaOutCS", "MainFormSetting.xml");

        public string OutFolder { get; set; } = "";

        /// <summary>
        /// Returns a new setting when there is no file yet, and null when the file cannot be read.
        /// </summary>
        public static MainFormSetting Read()
        {
            if (!File.Exists(FilePath))
            {
                return new MainFormSetting();
            }
            try
            {
                using (var stream = File.OpenRead(FilePath))
                {
                    return (MainFormSetting)new XmlSerializer(typeof(MainFormSetting)).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (var stream = File.Create(FilePath))
            {
                new XmlSerializer(typeof(MainFormSetting)).Serialize(stream, this);
            }
        }
    }
}
