using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Management;



namespace DbControl.Model
{
    /// <summary>
    /// A machine referenced by name. Only Name and IsLocal are saved; disk data and connection
    /// state exist only at runtime.
    /// </summary>
    public class FIServer : INotifyPropertyChanged, ISerializableObject
    {

        [XmlIgnore]
        public string InstancePath { get { return instancePath; } set { instancePath = value; } }
        [XmlIgnore]
        private string instancePath = LangResource.LangResource.FIServer;

        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }

        [XmlIgnore]
        public List<FIDisk> Disks { get; set; }

        [XmlIgnore]
        private bool couldConnect;

        /// <summary>
        /// Raises a change event so bound views update when a connection test finishes.
        /// </summary>
        [XmlIgnore]
        public bool CouldConnect { get { return couldConnect; } set { couldConnect = value; OnPropertyChanged("CouldConnect"); } }

        [XmlAttribute("IsLocal", DataType = "boolean")]
        public bool IsLocal { get; set; }



        //Constructors
        public FIServer()
        {
            Disks = new List<FIDisk>();
        }


        public FIServer(string serverName)
        {
            InstancePath = serverName;
            Name = serverName;
            Disks = new List<FIDisk>();

        }

        public void UpdateInstancePath()
        {
            InstancePath = LangResource.LangResource.FIServer;
        }

        /// <summary>
        /// This method load the Drive information and store it at the Disks.
        /// </summary>
        public void LoadDriveInfo()
        {
            //Creates the connection options.
            ConnectionOptions connection = new ConnectionOptions();
            //Get the path to the WMI root.
            string path = @"\\" + this.Name + @"\root\cimv2";
            //Creates the scope that encompass the connection.
            ManagementScope scope = new ManagementScope(path, connection);
            // Any connection or query failure is shown as an error, not thrown. Disks then keeps
            // its earlier contents, because it is cleared only after the query succeeds.
            try
            {
                //Connect to the desired path
                scope.Connect();
                //Path to the info that should be retrieved.
                string diskQuery = "Select * from Win32_LogicalDisk";
                //Creates the query with the ToRetrieve + Query where it should retrieve.
                SelectQuery discos = new SelectQuery(diskQuery);
                using ManagementObjectSearcher pesquisa = new ManagementObjectSearcher(scope, discos);
                using ManagementObjectCollection resultados = pesquisa.Get();
                this.Disks.Clear();
                foreach (ManagementObject r in resultados)
                {
                    //Pick the fix and networked disks; a disconnected one has no size.
                    if ((uint)r["DriveType"] == 3 | (uint)r["DriveType"] == 4 && r["Size"] != null && r["FreeSpace"] != null)
                    { 
                        // WMI reports Size and FreeSpace as unsigned 64-bit, which is why the
                        // casts go to UInt64.
                        FIDisk disk = new FIDisk(r["Name"].ToString(),(UInt64) r["Size"], (UInt64) r["FreeSpace"]);
                        Disks.Add(disk);
                        
                    }
                    r.Dispose();
                }

            }
            catch (Exception e)
            {
                 string msg = "An error occurred trying to extract the logical disk info from server " + Name + ". ";
                UiMessage.Display(msg, msg + e.Message, UiMessage.eType.Error);
            }

        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion //INotifyPropertyChanged Members
    }
}
