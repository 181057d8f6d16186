/*
 * Plain data classes with no behavior. DeleteSettingsItem holds one named set of delete limits,
 * and DiskThreshold holds one disk's limit and colors. Both are kept in the settings lists and
 * written to XML through their public members.
 */
namespace DbControl.Model
{
    public class DeleteSettingsItem
    {
        public string Name { get; set; }

        public bool DeleteMain { get; set; }
        public int TimeLimitMain { get; set; }

        public bool DeleteProtocol { get; set; }
        public int CaseProtocol { get; set; }
        public int TimeLimitProtocol { get; set; }
        public int UnitsToKeep { get; set; }
        public int UnitsToDelete { get; set; }
        public bool TypeAndBench { get; set; }
    }

    public class DiskThreshold
    {
        public int Id;
        public string Server;
        public string Disk;
        public string DiskType;
        public double Threshold;
        public bool RelativeOrAbsolute;
        public System.Windows.Media.Color ThresholdColor;
        public System.Windows.Media.Color FreeSpaceColor;
        public System.Windows.Media.Color UsedSpaceColor;
    }
}
