/*
 * Defines the application settings saved as one XML file, and the color thresholds stored in them.
 * DbControlSettings fills defaults in its constructor, which also runs when XmlSerializer creates
 * the object. Values found in the file therefore replace the defaults, and missing ones keep them.
 * RestoreFromXML then removes the two default disk thresholds when the file brought its own.
 * ColorThreshold stores its TimeSpan as ticks so that it survives serialization.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Xml.Serialization;

namespace DbControl.Model
{
    public class ColorThreshold
    {
        public int Id;
        [XmlIgnore]
        public TimeSpan Threshold;
        public Color ThresholdColor;
        public int ThresholdLevel;
        public TimeInterval Interval;

        /// <summary>
        /// XmlSerializer cannot round-trip a TimeSpan, so Threshold is ignored and this tick count
        /// is saved under the Threshold element name instead; one hour is 36,000,000,000 ticks.
        /// </summary>
        [XmlElement("Threshold")]
        public long ThresholdTicks {
            get { return Threshold.Ticks; } 
            set { Threshold = new TimeSpan(value); } }

        /// <summary>
        /// Required by XmlSerializer to create instances on load.
        /// </summary>
        public ColorThreshold() { }

        public ColorThreshold(TimeSpan threshold, Color thresholdColor) 
        {
            Threshold = threshold;
            ThresholdColor = thresholdColor;
        }

        public ColorThreshold(TimeSpan threshold, Color thresholdColor, int thresholdLevel, TimeInterval interval)
        {
            Threshold = threshold;
            ThresholdColor = thresholdColor;
            ThresholdLevel = thresholdLevel;
            Interval = interval;
        }
    }

    public class DbControlSettings : ISerializableObject
    {
        [XmlArrayItem("ThresholdItem")]
        public ObservableCollection<ColorThreshold> Thresholds;

        [XmlArrayItem("DiskThresholdItem")]
        // Save disk availability thresholds
        public ObservableCollection<DiskThreshold> DiskThresholds;

        [XmlArrayItem("DeleteSettingsItem")]
        public ObservableCollection<DeleteSettingsItem> DeleteSettingsItems;

        /// <summary>
        /// Not marked XmlIgnore, so the path is saved in the file and read back with it.
        /// </summary>
        public string InstancePath { get; set; }

        [XmlElement]
        public string QuavoriaSoftwareRoot { get; set; }
        [XmlElement]
        public string CleanupDbPath { get; set; }
        [XmlElement]
        public string DbControlStartupPath { get; set; }
        [XmlElement]
        public string FactoryDataFile { get; set; }
        [XmlElement]
        public string ManageFilesPath { get; set; }
        [XmlElement]
        public string ManageFilesStartupPath { get; set; }
        [XmlElement]
        public string DeletionPassword { get; set; }
        [XmlElement]
        public string SqlScripts { get; set; }
        [XmlElement]
        public string ProdDbFile { get; set; }
        [XmlElement]
        public string ShrinkDbFile { get; set; }

        public DbControlSettings()
        {
            Thresholds = new ObservableCollection<ColorThreshold>();
            DiskThresholds = new ObservableCollection<DiskThreshold>();
            DeleteSettingsItems = new ObservableCollection<DeleteSettingsItem>();
            // Runs before XmlSerializer fills the object, so loaded values replace these defaults;
            // the serializer adds the saved disk entries after the two defaults, which
            // RestoreFromXML then drops.
            GetDefaultSettings();
        }

        /// <summary>
        /// Save class
        /// </summary>
        public void SaveToXML()
        {
            ObjectSerializer<DbControlSettings>.Serialize(this);
        }

        /// <summary>
        /// Load class
        /// </summary>
        /// <returns></returns>
        public DbControlSettings RestoreFromXML()
        {
            DbControlSettings settings = ObjectSerializer<DbControlSettings>.Deserialize(this);
            // A file with disk thresholds of its own replaces the constructor's two defaults.
            if (settings.DiskThresholds.Count > 2)
            {
                // Example: a file with three disk entries loads as the two defaults plus three,
                // five in all, and the two removals leave the file's three. A file with none
                // leaves only the two defaults, which are kept.
                settings.DiskThresholds.RemoveAt(0);
                settings.DiskThresholds.RemoveAt(0);
            }
            return settings;
        }

        //set default settings
        public void GetDefaultSettings()
        {
            //Config File instancepath
            this.InstancePath = "C:\\Quavoria\\Analysis\\DbControl\\DbControlSettings.xml";

            //Path
            if (QuavoriaSoftwareRoot == null) QuavoriaSoftwareRoot = System.Environment.GetEnvironmentVariable("QuavoriaSoftwareRoot", EnvironmentVariableTarget.Machine);
            // Reached when the machine-level environment variable is absent; the tool paths below
            // are built from whichever root was found.
            if (QuavoriaSoftwareRoot == null) QuavoriaSoftwareRoot = "C:\\Program Files (x86)\\Quavoria";

            // Each path is filled only while still null, so calling this after loading keeps the
            // loaded values.
            if (CleanupDbPath == null) CleanupDbPath = QuavoriaSoftwareRoot + "\\DbControl\\CleanupDb\\CleanupDb.exe";
            if (DbControlStartupPath == null) DbControlStartupPath = "C:\\Quavoria\\Analysis\\DbControl\\";
            if (FactoryDataFile == null) FactoryDataFile = "FactoryData.xml";
            if (ManageFilesPath == null) ManageFilesPath = QuavoriaSoftwareRoot + "\\DbControl\\ManageFiles\\ManageFiles.exe";
            if (ManageFilesStartupPath == null) ManageFilesStartupPath = "C:\\Quavoria\\Analysis\\DbControl\\ManageFiles\\";
            if (DeletionPassword == null) DeletionPassword = "DELETION_PASSWORD";
            // Depends on DbControlStartupPath being set first, which the line order ensures, and
            // on that path ending in a backslash for this join.
            if (SqlScripts == null) SqlScripts = DbControlStartupPath + "SqlScripts\\";
            if (ProdDbFile == null) ProdDbFile = "ProdDbConf.xml";
            if (ShrinkDbFile == null) ShrinkDbFile = "ShrinkDbConf.xml";

            // Default disk available threshold
            if (DiskThresholds.Count == 0)
            {
                // Defaults are added only to an empty list, which is the case in the constructor
                // before any file data arrives.
                DiskThreshold diskSys = new DiskThreshold();
                diskSys.Id = 0;
                diskSys.DiskType = "System";
                diskSys.Threshold = 5;
                diskSys.RelativeOrAbsolute = false;
                diskSys.FreeSpaceColor = Colors.LimeGreen;
                diskSys.ThresholdColor = Colors.Red;
                diskSys.UsedSpaceColor = Colors.Gray;

                DiskThreshold diskData = new DiskThreshold();
                diskData.Id = 1;
                diskData.DiskType = "Data";
                diskData.Threshold = 20;
                diskData.RelativeOrAbsolute = true;
                diskData.FreeSpaceColor = Colors.LimeGreen;
                diskData.ThresholdColor = Colors.Red;
                diskData.UsedSpaceColor = Colors.Gray;

                // Order matters: RestoreFromXML removes the first two items, which are these two.
                DiskThresholds.Add(diskSys);
                DiskThresholds.Add(diskData);
            }
	    }
    }
}
