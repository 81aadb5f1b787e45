// Stand-in for WMI's printer events (System.Management) on machines without WMI, holding only the members
// the launcher calls. Printers are the files of the folder WMI_PRINTERS_DIR, else "printers" in the current
// directory: each file is one Win32_Printer instance, with lines Property=Value.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    public class WqlEventQuery
    {
        public WqlEventQuery(string eventClassName, TimeSpan withinInterval, string condition)
        {
            EventClassName = eventClassName;
            WithinInterval = withinInterval;
            Condition = condition;
        }

        internal string EventClassName { get; }
        internal TimeSpan WithinInterval { get; }
        internal string Condition { get; }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class ManagementBaseObject
    {
        // Asking for a property the instance lacks throws, as WMI does.
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher
    {
        private readonly WqlEventQuery _query;

        public event EventArrivedEventHandler EventArrived;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            _query = query;
        }

        /// <summary>
        /// Reads "SELECT * FROM event class WITHIN seconds WHERE condition".
        /// </summary>
        public ManagementEventWatcher(string query)
        {
            Match m = Regex.Match(query, @"^SELECT \* FROM (\w+) WITHIN ([\d.]+) WHERE (.*)$");
            // Only queries of exactly this form are read. Another form throws FormatException here
            // at construction, while System.Management accepts any WQL text and reports an invalid
            // query only when the watcher starts.
            _query = new WqlEventQuery(m.Groups[1].Value, TimeSpan.FromSeconds(double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)), m.Groups[3].Value);
        }

        /// <summary>
        /// Printers already in the folder raise nothing; the folder is then polled every WITHIN interval.
        /// </summary>
        public void Start()
        {
            string folder = Environment.GetEnvironmentVariable("WMI_PRINTERS_DIR") ?? "printers";
            Directory.CreateDirectory(folder);
            Dictionary<string, string> known = Read(folder);

            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(_query.WithinInterval);
                    Dictionary<string, string> now = Read(folder);
                    foreach (KeyValuePair<string, string> printer in now)
                    {
                        if (!known.TryGetValue(printer.Key, out string before))
                            Raise("__InstanceCreationEvent", printer.Value, null);
                        else if (before != printer.Value)
                            Raise("__InstanceModificationEvent", printer.Value, before);
                    }
                    // A printer whose file disappears raises nothing here, unlike WMI, which
                    // raises __InstanceDeletionEvent for a removed instance.
                    known = now;
                }
            }) { IsBackground = true }.Start();
        }

        private static Dictionary<string, string> Read(string folder)
        {
            return Directory.GetFiles(folder).ToDictionary(file => file, File.ReadAllText);
        }

        private void Raise(string eventClass, string target, string previous)
        {
            if (eventClass != _query.EventClassName)
                return;

            ManagementBaseObject e = new ManagementBaseObject();
            e.Properties["TargetInstance"] = new PropertyData(Printer(target));
            if (previous != null)
                e.Properties["PreviousInstance"] = new PropertyData(Printer(previous));

            if (Holds(e, _query.Condition))
                EventArrived?.Invoke(this, new EventArrivedEventArgs(e));
        }

        private static ManagementBaseObject Printer(string text)
        {
            ManagementBaseObject printer = new ManagementBaseObject();
            foreach (string line in text.Split('\n'))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                    printer.Properties[line.Substring(0, equals).Trim()] = new PropertyData(line.Substring(equals + 1).Trim());
            }
            return printer;
        }

        /// <summary>
        /// Terms X ISA "Class" and X.Property = VALUE joined by AND, compared as text without case, as WQL
        /// does; every instance here is a Win32_Printer.
        /// </summary>
        private static bool Holds(ManagementBaseObject e, string condition)
        {
            foreach (string term in condition.Split(" AND "))
            {
                Match m = Regex.Match(term.Trim(), "^(\\w+)(?: ISA |\\.(\\w+) = )\"?([^\"]*)\"?$");
                if (!m.Success || !e.Properties.TryGetValue(m.Groups[1].Value, out PropertyData instance))
                    return false;

                string value = "Win32_Printer";
                if (m.Groups[2].Success)
                    value = ((ManagementBaseObject)instance.Value).Properties.TryGetValue(m.Groups[2].Value, out PropertyData property) ? (string)property.Value : null;

                if (!string.Equals(value, m.Groups[3].Value, StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }
    }
}
