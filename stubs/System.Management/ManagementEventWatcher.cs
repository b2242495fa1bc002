// Stand-in for System.Management (WMI), with only the members that LyncConsole calls.
using System;
using System.Collections.Generic;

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

        /// <summary>WMI is a Windows service: no event arrives here.</summary>
        public void Start() { }
    }
}
