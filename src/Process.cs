using System.Management;

namespace WMI.Win32
{
	/// <summary>
	/// The WMI class Win32_Process: one process, wrapping its management object.
	/// </summary>
	public class Process
	{
		readonly ManagementBaseObject curObj;
		public Process(ManagementBaseObject theObject)
		{
			curObj = theObject;
		}
	}
}
