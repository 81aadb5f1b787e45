/*
 * Starts a printer watcher on this machine and launches the executable "DYMOConnect.exe", found in
 * this program's own directory, whenever a printer with a supported driver is added or comes back
 * online. HookWMI registers two WMI event watchers, and both of them route their events to
 * LaunchDYMOConnect. That method reads the printer's driver name, checks it against a fixed list,
 * and starts the executable. Main then blocks forever so the watchers keep delivering events.
 */
using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;

namespace QuataBex
{
    class Program
    {
        private const string DEVICE_EVENT_TYPE = "__InstanceModificationEvent";

        /// <summary>
        /// Requires the previous state to be offline, so a printer that is already online and gets
        /// modified for another reason does not trigger a launch.
        /// </summary>
        private const string DEVICE_CONNECTED_QUERY = "TargetInstance ISA \"Win32_Printer\" AND " +
                            "TargetInstance.WorkOffline = FALSE AND " +
                            "PreviousInstance.WorkOffline = TRUE";

        /// <summary>
        /// WITHIN 2 makes WMI poll for newly created printer instances every two seconds.
        /// </summary>
        private const string DEVICE_ADDED_QUERY = "SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE" +
                                                    " TargetInstance ISA \"Win32_Printer\"";

        private static Logger _logger;
        private static ManagementEventWatcher _deviceConnectedWatcher;
        private static ManagementEventWatcher _deviceAddedWatcher;

        static void Main(string[] args)
        {
            _logger = LogManager.GetLogger("LauncherLogger");
            _logger.Info("DYMO Connect Launcher started");

            HookWMI();

            // This thread never ends, and Join blocks Main on it, so the process stays alive while
            // the watchers deliver events on their own threads.
            Thread watcher = new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(5000);
                }
            });

            watcher.Start();
            watcher.Join();

        }

        private static void HookWMI()
        {
            TimeSpan checkInterval = new TimeSpan(0, 0, 1);

            // The one-second checkInterval becomes the polling interval for the modification
            // query.
            _deviceConnectedWatcher = new ManagementEventWatcher(new WqlEventQuery(DEVICE_EVENT_TYPE, checkInterval, DEVICE_CONNECTED_QUERY));
            _deviceAddedWatcher = new ManagementEventWatcher(DEVICE_ADDED_QUERY);

            _deviceConnectedWatcher.EventArrived += _deviceConnectedWatcher_EventArrived;
            _deviceAddedWatcher.EventArrived += _deviceAddedWatcher_EventArrived;

            // Both handlers are attached before Start, so the first events already reach
            // LaunchDYMOConnect.
            _deviceConnectedWatcher.Start();
            _deviceAddedWatcher.Start();
        }

        private static void _deviceAddedWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            LaunchDYMOConnect(e);
        }

        private static void _deviceConnectedWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            LaunchDYMOConnect(e);
        }

        private static void LaunchDYMOConnect(EventArrivedEventArgs args)
        {
            _logger.Info("Event arrived");
            // Any failure here is logged and swallowed. This includes a missing TargetInstance or
            // a null DriverName from GetDriverNameFromArgs, so one bad event does not stop later
            // ones.
            try
            {
                string driverName = GetDriverNameFromArgs(args);

                _logger.Info("Driver name is: " + driverName);

                if (IsSupportedDYMOPrinter(driverName))
                {
                   _logger.Info("Starting DYMOConnect");
                   string exePath = System.IO.Path.Combine(GetAssemblyDirectory(System.Reflection.Assembly.GetExecutingAssembly()), "DYMOConnect.exe");
                    _logger.Info("Starting at: " + exePath);
                    Process.Start(exePath);
                }
                
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Exception handling event");
                _logger.Error(ex.ToString());

                // ignore
            }
        }

        public static string GetAssemblyDirectory(Assembly assembly)
        {
            UriBuilder uri = new UriBuilder(assembly.CodeBase);
            return System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
        }

        private static string GetDriverNameFromArgs(EventArrivedEventArgs e)
        {
            return (e.NewEvent.Properties["TargetInstance"].Value as ManagementBaseObject).Properties["DriverName"].Value.ToString();
        }

        private static bool IsSupportedDYMOPrinter(string driverName)
        {
            // Exact, case-sensitive comparison, so a name that differs only in casing or by a
            // suffix returns false.
            return driverName == "DYMO LabelManager 280" ||
                    driverName == "DYMO LabelManager PnP" ||
                    driverName == "DYMO LabelManager 420P" ||
                    driverName == "DYMO MobileLabeler" ||
                    driverName == "DYMO LabelWriter Wireless" ||
                    driverName == "DYMO LabelWriter 450" ||
                    driverName == "DYMO LabelWriter 450 Turbo" ||
                    driverName == "DYMO LabelWriter 450 Twin Turbo" ||
                    driverName == "DYMO LabelWriter 450 DUO Label" ||
                    driverName == "DYMO LabelWriter 450 DUO Tape" ||
                    driverName == "DYMO LabelWriter 4XL";
        }
    }
}
