using System;
using System.Collections;
using System.Linq;
using System.Management;
using System.Diagnostics;
using System.Configuration;
using Microsoft.Win32;
using System.Windows;

namespace DbControl.Model
{
    static class Utility
    {
        //Get drive size of a server
        static public FIDisk LoadServerDriveInfo(string ServerName, string DrivePath)
        {
            //To set the user Credential in Sharepath
            ConnectionOptions ConOpt = new ConnectionOptions();

            //WMI path of the server
            string RdshareName = @"\\" + ServerName + @"\root\cimv2";

            //WMI Scope with the COnnection Option
            ManagementScope ms = new ManagementScope(RdshareName, ConOpt);

            //FIDisk to store the drive Result
            FIDisk FidiskObj = new FIDisk();

            try
            {
                //Connects for scope Path
                ms.Connect();

                //Query the drive by its name, e.g. Name = 'C:'
                string drive = (DrivePath ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                // DrivePath is the letter without the colon, for example "C" gives Name = 'C:'.
                // Passing "C:" would produce 'C::' and match no disk.
                string strQuery = "Select * from Win32_LogicalDisk Where Name = '" + drive + ":'";

                //Creates Selectquery
                SelectQuery seqry = new SelectQuery(strQuery);

                //Creates ManagementObjectSearcher with ms(Scope) and seqry(Query)
                using ManagementObjectSearcher mosrch = new ManagementObjectSearcher(ms, seqry);

                //Gets Result into ManagementObjectCollection
                using ManagementObjectCollection mocoll = mosrch.Get();

                //Iterates ManagementObjectCollection and fill the value into FIDisk result
                foreach (ManagementObject item in mocoll)
                {
                    // DriveType 3 is a local disk and 4 a network drive. Any other drive type, or a
                    // disconnected one without a size, leaves the empty FIDisk, so the caller gets
                    // the same result as for a drive that was not found.
                    if (((uint)item["DriveType"] == (uint)3 || (uint)item["DriveType"] == (uint)4) && item["Size"] != null && item["FreeSpace"] != null)
                    {
                        // WMI returns Size and FreeSpace as UInt64 boxed in an object, so the cast
                        // has to be exactly UInt64.
                        FidiskObj = new FIDisk(item["Name"].ToString(), (UInt64)item["Size"], (UInt64)item["FreeSpace"]);
                    }
                    item.Dispose();
                }

                //Returns result
                return FidiskObj;
            }
            catch (Exception ex)
            {
                // Rethrowing this way resets the stack trace to this method; connection and query
                // failures still reach the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Takes the items picked in a list into a view model's selection, which Select all fills
        /// and Clear empties: removed items leave it, added ones join it once.
        /// </summary>
        public static void UpdateSelection(IList selection, IList removedItems, IList addedItems)
        {
            foreach (object item in removedItems)
                selection.Remove(item);
            foreach (object item in addedItems)
                if (!selection.Contains(item))
                    selection.Add(item);
        }

        //Check if Event Source Exist
        public static bool CheckEventSource(string logName, string serverName)
        {
            try
            {
                EventLog eventLog = new EventLog(logName, serverName);
                // Reading the display name forces the log lookup, which throws if the log does not
                // exist on that server.
                string logDisplayName = eventLog.LogDisplayName;

                return true;
            }
            catch (InvalidOperationException)
            {
                // InvalidOperationException is the missing-log case. Any other exception, such as
                // the server being unreachable, falls to the general handler with a different
                // message.
                string message = LangResource.LangResource.MsgCheckEventLog + logName + LangResource.LangResource.MsgCheckEventExist + serverName;
                UiMessage.Display(message, message, UiMessage.eType.Warning);

                return false;
            }
            catch (Exception ex)
            {
                string message = LangResource.LangResource.MsgCheckEventLog + logName + LangResource.LangResource.MsgCheckEventFail + serverName;
                UiMessage.Display(message, message + ". " + ex.Message, UiMessage.eType.Warning);

                return false;
            }
        }

        //Update config setting
        public static void UpdateSetting(String key, String value)
        {
            //https://msdn.microsoft.com/en-us/library/system.configuration.configuration.aspx
            //http://www.codeproject.com/Articles/84216/Mixing-Dynamic-and-Static-Properties-using-the-Vis
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The key must already exist in appSettings. This method never adds one, and an absent
            // key fails at this line.
            configuration.AppSettings.Settings[key].Value = value;
            // Writes to the exe's .config file, so the process needs write access to the
            // application folder.
            configuration.Save();

            // Without the refresh, ConfigurationManager.AppSettings would keep returning the
            // cached old value until restart.
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Parses "hh:mm", for example "07:30" gives 07:30:00. On bad input it shows a message box
        /// and returns TimeSpan.Zero, so a caller cannot tell "0:00" from an error.
        /// </summary>
        public static TimeSpan getTimeSpanFromString(string StringArg)
        {
            TimeSpan newTSpan;
            newTSpan = new TimeSpan();
            string[] hhmm = new string[2];
            
            // A string without ':' makes hhmm[1] throw IndexOutOfRange, which the general catch
            // reports as a format error. Parts after a second ':' are ignored.
            hhmm = StringArg.Split(':');
            int hh = 0, mm = 0, ss = 0;

            try
            {
                hh = Convert.ToInt32(hhmm[0]);
                mm = Convert.ToInt32(hhmm[1]);
                if (hh > 24 || hh < 0 || mm > 60 || mm < 0)
                {
                    throw new System.ArgumentException("'hh' must be between 0-24 and 'mm' must be between 0-60! Please correct.");
                }
                // Hours 24 and minutes 60 pass the check, giving one day or an extra hour, for
                // example "24:00" gives 1.00:00:00.
                newTSpan = new TimeSpan(hh, mm, ss);
            }
            catch (System.ArgumentException ex)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show(ex.Message, "Error",
                                            MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show("Specified time is incorrect. Please use the format hh:mm", "Error",
                                            MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return newTSpan;
   
        }

        /// <summary>
        /// Days are dropped, so 1.02:05 formats as "02:05". Negative spans give strings such as
        /// "0-5".
        /// </summary>
        public static string getStringFromTimeSpan(TimeSpan TimeSpanArg)
        {
            string hh;
            string mm;
            if (TimeSpanArg.Hours < 10)
                hh = "0" + TimeSpanArg.Hours.ToString();
            else
                hh = TimeSpanArg.Hours.ToString();
            if (TimeSpanArg.Minutes < 10)
                mm = "0" + TimeSpanArg.Minutes.ToString();
            else
                mm = TimeSpanArg.Minutes.ToString();
            string sTSpan = hh + ":" + mm;
            return sTSpan;
        }

        /// <summary>
        /// Returns "" when the dialog is cancelled.
        /// </summary>
        public static string PickFile()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".mdb";
            dlg.Filter = "MS Access files (*.mdb, *.accdb)|*.mdb;*.accdb";

            // Display OpenFileDialog by calling ShowDialog method
            Nullable<bool> result = dlg.ShowDialog();

            // Return the selected file name
            if (result == true)
            {
                string filename = dlg.FileName;
                return filename;
            }
            else
                return "";
        }
    }
}
