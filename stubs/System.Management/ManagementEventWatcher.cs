// Stand-in for System.Management (WMI), with only the members that LyncConsole calls. The watch
// lists this machine's processes (/proc/<pid>/comm stands for Win32_Process's Name) and reports
// those that appear or go.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    public class ManagementBaseObject
    {
        readonly IDictionary<string, object> properties;
        internal ManagementBaseObject(IDictionary<string, object> properties) { this.properties = properties; }
        public object this[string propertyName] { get { return properties[propertyName]; } }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent) { NewEvent = newEvent; }
        public ManagementBaseObject NewEvent { get; private set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class WqlEventQuery
    {
        public WqlEventQuery(string eventClassName, TimeSpan withinInterval, string condition)
        {
            EventClassName = eventClassName;
            WithinInterval = withinInterval;
            Condition = condition;
        }
        internal string EventClassName { get; private set; }
        internal TimeSpan WithinInterval { get; private set; }
        internal string Condition { get; private set; }
    }

    public class ManagementEventWatcher
    {
        readonly WqlEventQuery query;
        public ManagementEventWatcher(WqlEventQuery query) { this.query = query; }
        public event EventArrivedEventHandler EventArrived;

        /// <summary>
        /// Every WithinInterval, raises EventArrived for each process named in the condition
        /// (TargetInstance.Name = '...') that was created (__InstanceCreationEvent) or deleted
        /// (__InstanceDeletionEvent) since the last look. Processes running now are not reported.
        /// </summary>
        public void Start()
        {
            string name = Regex.Match(query.Condition, @"TargetInstance\.Name\s*=\s*'([^']*)'", RegexOptions.IgnoreCase).Groups[1].Value;
            bool created = query.EventClassName.Equals("__InstanceCreationEvent", StringComparison.OrdinalIgnoreCase);
            HashSet<string> last = Processes(name);
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(query.WithinInterval);
                    HashSet<string> now = Processes(name);
                    foreach (string pid in created ? now : last)
                    {
                        if (!(created ? last : now).Contains(pid))
                        {
                            Dictionary<string, object> process = new Dictionary<string, object> { { "Name", name }, { "ProcessId", uint.Parse(pid) } };
                            Dictionary<string, object> instanceEvent = new Dictionary<string, object> { { "TargetInstance", new ManagementBaseObject(process) } };
                            EventArrived?.Invoke(this, new EventArrivedEventArgs(new ManagementBaseObject(instanceEvent)));
                        }
                    }
                    last = now;
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>The ids of this machine's processes with the name.</summary>
        static HashSet<string> Processes(string name)
        {
            HashSet<string> ids = new HashSet<string>();
            foreach (string directory in Directory.GetDirectories("/proc"))
            {
                try
                {
                    string pid = Path.GetFileName(directory);
                    if (char.IsDigit(pid[0]) && File.ReadAllText(directory + "/comm").Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        ids.Add(pid);
                    }
                }
                catch (IOException)
                {
                    // The process ended while it was read.
                }
            }
            return ids;
        }
    }
}
