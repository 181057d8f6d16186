/*
 * Wraps one FIServer for binding. Name, Disks and CouldConnect read and write straight through to
 * the model and raise change events only on a real change, while IsSelected lives only in this
 * view model. LoadDriveInfo queries WMI on the remote machine for logical disks and merges them
 * into Disks, updating entries whose letter already exists and adding new ones. It can run on the
 * UI thread or on a background worker, so failures are shown through the application dispatcher
 * and reported by a false return.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Management; // WMI
using DbControl.Model;

namespace DbControl.ViewModel
{
    public class ServerViewModel : WorkspaceViewModel
    {
        #region Fields
        readonly FIServer _server;

        private bool _isSelected;
        #endregion Fields

        #region Constructor
        public ServerViewModel(FIServer server)
        {
            if (server == null)
                throw new ArgumentNullException("server");

            _server = server;
        }
        #endregion Constructor

        #region public Properties
        public string Name
        {
            get { return _server.Name; }
            set
            {
                if (value == _server.Name)
                    return;

                _server.Name = value;
                base.OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// The setter compares references, so assigning the same list raises nothing; LoadDriveInfo
        /// changes the list in place without raising Disks.
        /// </summary>
        public List<FIDisk> Disks
        {
            get { return _server.Disks; }
            set
            {
                if (value == _server.Disks)
                    return;
                _server.Disks = value;
                base.OnPropertyChanged("Disks");
            }
        }

        public bool CouldConnect
        {
            get { return _server.CouldConnect; }
            set
            {
                if (value == _server.CouldConnect)
                    return;

                _server.CouldConnect = value;
                base.OnPropertyChanged("CouldConnect");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected)
                    return;

                _isSelected = value;
                base.OnPropertyChanged("IsSelected");
            }
        }
        #endregion public Properties

        #region Methods
        /// <summary>
        /// Connects to \\Name\root\cimv2 with default connection options and returns true unless an
        /// exception occurs.
        /// </summary>
        public bool LoadDriveInfo()
        {
            bool bLoaded = true;

            ConnectionOptions conOption = new ConnectionOptions();
            var scope = @"\\" + this.Name + @"\root\cimv2";
            var mScope = new ManagementScope(scope, conOption);

            try
            {
                mScope.Connect();

                var queryString = "Select * from Win32_LogicalDisk";
                var query = new SelectQuery(queryString);
                using var mosDisk = new ManagementObjectSearcher(mScope, query);
                using var mocDisk = mosDisk.Get();

                foreach (var o in mocDisk)
                {
                    using var mo = (ManagementObject)o;
                    // Keeps only WMI DriveType 3 (local disk) and 4 (network drive); a disconnected
                    // drive reports no size and is skipped.
                    if ((UInt32)mo["DriveType"] == (UInt32)3 | (UInt32)mo["DriveType"] == (UInt32)4 && mo["Size"] != null && mo["FreeSpace"] != null)
                    {
                        // Disks are keyed by the first character of the WMI Name, so "C:" becomes
                        // "C". A match updates the sizes; otherwise a new FIDisk is added.
                        if (Disks.Any(d => d.Name == mo["Name"].ToString().Substring(0, 1)))
                        {
                            var disk = Disks.Where(d => d.Name == mo["Name"].ToString().Substring(0, 1)).Single();
                            disk.Size = (UInt64)mo["Size"];
                            disk.FreeSpace = (UInt64)mo["FreeSpace"];
                            // Derived value: Size 500 GB and FreeSpace 120 GB give 380 GB used.
                            disk.UsedSpace = disk.Size - disk.FreeSpace;
                        }
                        else
                        {
                            var disk = new FIDisk(
                                                    mo["Name"].ToString().Substring(0, 1),
                                                    (UInt64)mo["Size"],
                                                    (UInt64)mo["FreeSpace"]);
                            // New disks over 100,000,000,000 bytes are labelled Data and the rest
                            // System, so a 256 GB disk is Data and an 80 GB disk is System. The
                            // label is set only when a disk is first added.
                            if (disk.Size > 100000000000)
                                disk.DiskType = "Data";
                            else
                                disk.DiskType = "System";
                            Disks.Add(disk);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception from connecting or querying makes the method return false; disks
                // added before the exception stay in the list.
                bLoaded = false;
                string msg = LangResource.LangResource.SVMsgError + Name;
                // BeginInvoke with Send priority queues the message on the UI thread without
                // blocking the caller, which is needed when this runs on the background worker.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() => UiMessage.Display(msg, msg + e.Message, UiMessage.eType.Error)));
            }

            return bLoaded;
        }
        #endregion Methods
    }
}
