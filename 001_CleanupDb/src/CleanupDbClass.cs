/*
 * Runs a cleanup script against the result database of one production line and stops and restarts
 * that line's collector Windows service around it. ExecuteCleanup checks the arguments and two app
 * settings, then loads the factory XML into a model whose class is chosen by a text check. It
 * confirms the line is usable, builds the SQL connection from the model and reads ProcEXEC.sql
 * from the script folder. Failures are written to the event log instead of being thrown. The stop,
 * start and script steps record their failures in the static ServiceError and ScriptError flags,
 * which decide the result together with the early returns.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace CleanupDb
{
    public class CleanupDbClass
    {
        /// <summary>
        /// Set when the collector cannot be stopped or started; a failed stop keeps the script from
        /// running, and any failure makes ExecuteCleanup return false.
        /// </summary>
        private static bool ServiceError;
        /// <summary>
        /// Set when the script throws or when con_InfoMessage sees a message above severity 10;
        /// makes ExecuteCleanup return false.
        /// </summary>
        private static bool ScriptError;

        /// <summary>
        /// Each StopService and StartService call replaces this with a new controller for the same
        /// name and host.
        /// </summary>
        private static ServiceController controller;
        private static string LineName = "";
        /// <summary>
        /// Prefix for error entries, set to "&lt;line&gt;; Message: " only once the settings checks
        /// have passed; entries logged before that carry their own text.
        /// </summary>
        private static string Msg = "";

        /// <summary>
        /// Second command-line argument, if any; only the exact value "DeleteOnly" is checked.
        /// </summary>
        private static string additionalArgument;

        /// <summary>
        /// Returns true only when every check passes and neither flag is set. Example: arguments
        /// {"Line1", "DeleteOnly"} run the script once with the collector untouched, while
        /// {"Line1"} stops the collector, runs the script and starts the collector again.
        /// </summary>
        public bool ExecuteCleanup(string[] args)
        {
            IFactoryModel model;

            var ci = new System.Globalization.CultureInfo("en-US");
            try
            {
                // An empty argument array makes args[0] throw, and the catch below reports that as
                // a missing line.
                LineName = args[0];
                if (string.IsNullOrEmpty(LineName))
                {
                    var msg = "Input argument missing: Please specify the line.";
                    WriteToEventLog(msg, EventLogEntryType.Error);
                    return false;
                }

                if (args.Length > 1)
                    additionalArgument = args[1];
            }
            catch (Exception ex)
            {
                var msg = "Input argument missing: Please specify the line. " + ex.Message;
                WriteToEventLog(msg, EventLogEntryType.Error);
                return false;
            }

            // Both keys come from the application's config file; each must be set and point to an
            // existing file or folder before anything else runs.
            var xmlPath = ConfigurationManager.AppSettings["FactoryData"];

            var sqlScriptPath = ConfigurationManager.AppSettings["SqlPath"];

            if (string.IsNullOrEmpty(xmlPath))
            {
                var msg = "The file path to the FactoryData.xml is not defined in the CleanupDb.exe.config";
                WriteToEventLog(msg, EventLogEntryType.Error);
                return false;
            }

            if (string.IsNullOrEmpty(sqlScriptPath))
            {
                const string msg = "The file path to the SQL scripts is not defined in the CleanupDb.exe.config";
                WriteToEventLog(msg, EventLogEntryType.Error);
                return false;
            }

            if (!File.Exists(xmlPath))
            {
                var msg = "The file path to the FactoryData.xml defined in the CleanupDb.exe.config does not exist. Please check: " + xmlPath;
                WriteToEventLog(msg, EventLogEntryType.Error);
                return false;
            }

            if (!Directory.Exists(sqlScriptPath))
            {
                var msg = "The file path to the SQL scripts defined in the CleanupDb.exe.config does not exist. Please check: " + sqlScriptPath;
                WriteToEventLog(msg, EventLogEntryType.Error);
                return false;
            }

            try
            {
                var content = File.ReadAllLines(xmlPath);
                // Any line of the file containing the text "Version", such as the root's Version
                // attribute, selects the version-3 model; otherwise the version-2 model is used.
                if (content.Any(i => i.Contains("Version")))
                    model = new FactoryModelVersion3.FactoryModel();
                else
                    model = new FactoryModelVersion2.FactoryModel();

                Msg = $"{LineName}; Message: ";

                // RestoreFromXML returns a new deserialized model, so the instance created above
                // only picks the type. Initialize must run before the lookups because it links
                // lines to their servers and databases. CheckCompliance returns an empty string
                // when the line is usable.
                model = model.RestoreFromXML(xmlPath);
                model.Initialize();
                var compliance = model.CheckCompliance(LineName);
                if (!string.IsNullOrEmpty(compliance))
                {
                    WriteToEventLog(compliance, EventLogEntryType.Error);
                    return false;
                }
            }
            catch (Exception ex)
            {
                WriteToEventLog(Msg + ex.Message, EventLogEntryType.Error);
                return false;
            }

            var scon = new SqlConnection(model.GetDbConnectionString(LineName));
            // Attached before the script runs, so every server message, PRINT output included, is
            // logged as it arrives.
            scon.InfoMessage += con_InfoMessage;
            // With this set, SQL errors of low severity arrive through InfoMessage instead of
            // exceptions; con_InfoMessage logs them as errors and fails the cleanup.
            scon.FireInfoMessageEventOnUserErrors = true;

            var scmd = new SqlCommand();
            scmd.Connection = scon;

            string strSQL;
            try
            {
                var info = new FileInfo(Path.Combine(sqlScriptPath, "ProcEXEC.sql"));
                // The whole file is sent as a single command text.
                strSQL = info.OpenText().ReadToEnd();
            }
            catch (Exception ex)
            {
                WriteToEventLog(Msg + ex.Message, EventLogEntryType.Error);
                return false;
            }

            scmd.CommandText = strSQL;
            // Timeout in seconds, which is one hour.
            scmd.CommandTimeout = 3600;

            // Looked up once here and passed to every stop, run and start step below.
            var collectorName = model.GetCollectorName(LineName);
            var collectorHost = model.GetCollectorLocation(LineName);

            try
            {
                // DeleteOnly runs the script without touching the collector service.
                if (additionalArgument == "DeleteOnly")
                {
                    TriggerDatabaseDeletion(scon, scmd, collectorName, collectorHost);
                }
                else
                {
                    // An empty result means the collector has a name and a resolved server, so it
                    // is stopped, the script runs and the collector is restarted. Otherwise a
                    // warning is logged and the script runs with the service left as it is.
                    var serviceCompliance = model.CheckCollectorCompliance(LineName);
                    if (string.IsNullOrEmpty(serviceCompliance))
                    {
                        // The script runs only if stopping did not throw, and after the service
                        // has stopped.
                        StopService(collectorName, collectorHost);
                        if (!ServiceError)
                            TriggerDatabaseDeletion(scon, scmd, collectorName, collectorHost, true);
                    }
                    else
                    {
                        WriteToEventLog(serviceCompliance, EventLogEntryType.Warning);
                        TriggerDatabaseDeletion(scon, scmd, collectorName, collectorHost);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteToEventLog(Msg + ex.Message, EventLogEntryType.Error);
                return false;
            }
            finally
            {
                // Covers exceptions raised before or inside the script step; calling Close on a
                // connection that is already closed does not throw.
                scon.Close();
            }

            return !ScriptError && !ServiceError;
        }

        /// <summary>
        /// SQL errors are logged, not rethrown, and make ExecuteCleanup return false. The restart
        /// in finally runs even when the script fails.
        /// </summary>
        private void TriggerDatabaseDeletion(SqlConnection sqlcon, SqlCommand sqlcmd, string collectorName, string collectorHost, bool restartService = false)
        {
            try
            {
                // The connection is opened only for this one command; if Open or ExecuteNonQuery
                // throws, the Close below is skipped and ExecuteCleanup's finally closes it.
                sqlcon.Open();
                sqlcmd.ExecuteNonQuery();
                sqlcon.Close();
            }
            catch (Exception ex)
            {
                ScriptError = true;
                WriteToEventLog(Msg + ex.Message, EventLogEntryType.Error);
            }
            finally
            {
                if (restartService) StartService(collectorName, collectorHost);
            }
        }

        /// <summary>
        /// Stops the service only from Running, StartPending or Paused, then waits with no timeout
        /// until it reports Stopped; in any other state nothing is done. Exceptions, for example an
        /// unknown service or an unreachable host, set ServiceError and are logged.
        /// </summary>
        private void StopService(string collectorName, string collectorHost)
        {
            try
            {
                controller = new ServiceController(collectorName, collectorHost);

                if (controller.Status.Equals(ServiceControllerStatus.Running) || controller.Status.Equals(ServiceControllerStatus.StartPending)
                                                                              || controller.Status.Equals(ServiceControllerStatus.Paused))
                {
                    controller.Stop();
                    controller.WaitForStatus(ServiceControllerStatus.Stopped);
                }
            }
            catch (Exception ex)
            {
                ServiceError = true;
                string message = collectorName + " could not be stopped on " + collectorHost + " because: " + ex.Message;
                WriteToEventLog(Msg + message, EventLogEntryType.Error);
            }
        }

        private void StartService(string collectorName, string collectorHost)
        {
            try
            {
                controller = new ServiceController(collectorName, collectorHost);

                // A stop-pending service is started once it has stopped. Start() is issued for paused
                // services as well; it does not wait for the service to reach Running.
                if (controller.Status.Equals(ServiceControllerStatus.StopPending))
                    controller.WaitForStatus(ServiceControllerStatus.Stopped);
                if (controller.Status.Equals(ServiceControllerStatus.Stopped) || controller.Status.Equals(ServiceControllerStatus.StopPending)
                                                                              || controller.Status.Equals(ServiceControllerStatus.Paused))
                {
                    controller.Start();
                }
            }
            catch (Exception ex)
            {
                // This is the same flag a failed stop sets, so a failed restart also makes
                // ExecuteCleanup return false even when the script succeeded.
                ServiceError = true;
                string message = collectorName + " could not be started on " + collectorHost + " because: " + ex.Message;
                WriteToEventLog(Msg + message, EventLogEntryType.Error);
            }
        }

        /// <summary>
        ///   Event handler for the SQLCon.InfoMessage.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private void con_InfoMessage(object obj, SqlInfoMessageEventArgs e)
        {
            // Severity 10 or lower counts as informational: a PRINT (severity 0) is logged as
            // Information, while a RAISERROR at severity 16 is logged as Error and sets
            // ScriptError.
            var error = e.Errors.Cast<SqlError>().Any(i => i.Class > 10);
            if (error) ScriptError = true;
            WriteToEventLog(Msg + e.Message, error ? EventLogEntryType.Error : EventLogEntryType.Information);
        }

        /// <summary>
        /// Writes to a custom event log under a fixed source. If that write throws, for example
        /// because the source is not registered, it registers a fallback source in the Application
        /// log and records that exception instead of the original message. A failure there is
        /// swallowed, so logging never throws to the caller.
        /// </summary>
        private void WriteToEventLog(string message, EventLogEntryType type)
        {
            try
            {
                var objEventLog = new EventLog("Quavoria");

                //Register the App as an Event Source
                objEventLog.Source = "Quavoria.CleanupDb";
                objEventLog.WriteEntry(message, type);
            }
            catch (Exception ex)
            {
                const string logName = "CleanupDb.ExceptionLog";
                try
                {
                    if (!EventLog.SourceExists(logName))
                    {
                        EventLog.CreateEventSource(logName, "Application");
                    }

                    EventLog log = new EventLog
                    {
                        Source = logName
                    };

                    string logMessage =
                        $"Exception: {ex.Message} \n\nStack: {ex.StackTrace}";
                    log.WriteEntry(logMessage, EventLogEntryType.Error);
                }
                catch
                { }
            }
        }
    }
}
