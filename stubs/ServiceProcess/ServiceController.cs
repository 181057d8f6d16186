// Stand-in for the Windows service manager, for runs off Windows: the few System.ServiceProcess
// members CleanupDb calls (ServiceController(name, machineName), Status, Stop(), Start(),
// WaitForStatus() and ServiceControllerStatus), backed by plain files instead of a service control
// manager.
//
// The folder is named by the environment variable SERVICE_STUB_DIR:
//   $SERVICE_STUB_DIR/<machineName>/<serviceName>.state  holds the service's status as one word
//                                                        (Running, Stopped, Paused, ...);
//                                                        a service without this file does not exist
//   $SERVICE_STUB_DIR/transitions.log                    gets one line per transition:
//                                                        <machine> TAB <service> TAB <old> -> <new>
// Stop() and Start() complete at once (no StopPending/StartPending in between); a state file that
// holds StopPending is completed to Stopped by WaitForStatus(Stopped).

using System.IO;
using System.Text;

namespace System.ServiceProcess
{
    /// <summary>Service states, with the values of the framework's enumeration.</summary>
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        Paused = 7,
    }

    public class ServiceController
    {
        private const string StateDirectoryVariable = "SERVICE_STUB_DIR";
        private const string TransitionLogName = "transitions.log";

        private static readonly object LogGate = new object();

        public ServiceController(string name, string machineName)
        {
            if (!IsValidName(machineName) && machineName != ".")
                throw new ArgumentException("Invalid value '" + machineName + "' for parameter 'machineName'.");
            if (!IsValidName(name))
                throw new ArgumentException("Invalid value '" + name + "' for parameter 'name'.");
            ServiceName = name;
            MachineName = machineName;
        }

        private string ServiceName { get; }

        private string MachineName { get; }

        /// <summary>Read from the state file on every access.</summary>
        public ServiceControllerStatus Status => ReadStatus();

        /// <summary>Stops a service that is not stopped already.</summary>
        public void Stop()
        {
            var current = ReadStatus();
            if (current == ServiceControllerStatus.Stopped || current == ServiceControllerStatus.StopPending)
                throw new InvalidOperationException("Cannot stop " + ServiceName + " service on computer '" + MachineName + "'.");
            Transition(current, ServiceControllerStatus.Stopped);
        }

        /// <summary>Starts a stopped service; any other state cannot be started.</summary>
        public void Start()
        {
            var current = ReadStatus();
            if (current != ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("Cannot start service " + ServiceName + " on computer '" + MachineName + "'.");
            Transition(current, ServiceControllerStatus.Running);
        }

        /// <summary>
        /// Returns once the service has the status: a stopping service stops now. A status that
        /// would never come throws instead of waiting for ever.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            var current = ReadStatus();
            if (current == ServiceControllerStatus.StopPending && desiredStatus == ServiceControllerStatus.Stopped)
                Transition(current, desiredStatus);
            else if (current != desiredStatus)
                throw new InvalidOperationException("Service " + ServiceName + " on computer '" + MachineName + "' is " + current + " and does not become " + desiredStatus + ".");
        }

        private static string StateDirectory
        {
            get
            {
                var directory = Environment.GetEnvironmentVariable(StateDirectoryVariable);
                if (string.IsNullOrEmpty(directory))
                    throw new InvalidOperationException("The service stand-in has no state folder: the environment variable " +
                                                        StateDirectoryVariable + " is not set.");
                return directory;
            }
        }

        private string StateFile => Path.Combine(StateDirectory, MachineName, ServiceName + ".state");

        private ServiceControllerStatus ReadStatus()
        {
            var file = StateFile;
            if (!File.Exists(file))
                throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '" + MachineName + "'.");

            var text = File.ReadAllText(file).Trim();
            if (!Enum.TryParse(text, true, out ServiceControllerStatus status) || !Enum.IsDefined(typeof(ServiceControllerStatus), status))
                throw new InvalidOperationException("The state file " + file + " holds '" + text + "', which is no service status.");
            return status;
        }

        private void Transition(ServiceControllerStatus from, ServiceControllerStatus to)
        {
            File.WriteAllText(StateFile, to + "\n");
            lock (LogGate)
            {
                File.AppendAllText(Path.Combine(StateDirectory, TransitionLogName),
                                   MachineName + "\t" + ServiceName + "\t" + from + " -> " + to + "\n",
                                   new UTF8Encoding(false));
            }
        }

        /// <summary>
        /// Non-empty and usable as one file or folder name. The machine name "." (this machine) is
        /// allowed too; its state files then lie directly in the state folder.
        /// </summary>
        private static bool IsValidName(string name) =>
            !string.IsNullOrEmpty(name) && name != "." && name != ".." &&
            name.IndexOf('/') < 0 && name.IndexOf('\\') < 0 && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
    }
}
