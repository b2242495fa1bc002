/*
 * Reads the key:value command-line options, then starts the Lync watcher and blocks until it
 * reports user activity. It builds an array of auto-reset events indexed by CustomEvents, hands
 * the exit event to the Lync object, and waits on the array. When the exit event fires it leaves
 * the loop and returns. Invalid arguments end the program before anything is started.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace LyncConsole
{
    class Program
    {
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        private static Guid GUID_GLOBAL_USER_PRESENCE = new Guid(0x786e8a1d, 0xb427, 0x4344, 0x92, 0x7, 0x9, 0xe7, 0xb, 0xdc, 0xbe, 0xa9);

        [DllImport("User32", SetLastError = true, EntryPoint = "RegisterPowerSettingNotification", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, Int32 Flags);

        /// <summary>
        /// Values are indices into the event array, and CustomEventMax is the array's length. A new
        /// event must be numbered below CustomEventMax.
        /// </summary>
        private enum CustomEvents : int
        {
            CustomEventExit = 0,
            CustomEventMax = 1
        }

        [StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
        internal struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public uint DataLength;
            public byte Data;
        }

         /// <summary>
         /// With no arguments, screen activation is on and the timeout is 30 seconds.
         /// </summary>
         private static char argValDelimiter = ':';
         private static bool turnScreenOn = true;
         private static int screenTimeout = 30;
         /// <summary>
         /// Returns 0 on success and -1 on the first bad argument; options parsed before it stay
         /// applied. Keys are d/D and t/T. "t:45" sets 45 seconds, "d:0" or "d:2" disables
         /// activation because only 1 enables it, and a later duplicate key overrides an earlier
         /// one. "t", "t:1:2" (wrong part count), "t:x" (parse throws and is caught) and "x:1"
         /// (unknown key) all return -1.
         /// </summary>
         private static int ParseCommandLineArgs(string[] args)
         {
             char[] delimiterChars = { argValDelimiter };

             foreach (string rawArg in args)
             {
                 string[] splitted = rawArg.Split(delimiterChars);
                 if (splitted.Length != 2)
                 {
                     return -1;
                 }

                 try
                 {
                     switch (splitted[0])
                     {
                         case "d":
                             {
                                 turnScreenOn = (int.Parse(splitted[1]) == 1);
                                 break;
                             }

                         case "D":
                             {
                                 turnScreenOn = (int.Parse(splitted[1]) == 1);
                                 break;
                             }

                         case "t":
                             {
                                 screenTimeout = int.Parse(splitted[1]);
                                 break;
                             }

                         case "T":
                             {
                                 screenTimeout = int.Parse(splitted[1]);
                                 break;
                             }

                         default:
                             {
                                 return -1;
                             }
                     }
                 }
                 catch
                 {
                     return -1;
                 }
             }

             return 0;
         }

        static void Main(string[] args)
        {

           bool RunningAsExe = true;

            if(0 != ParseCommandLineArgs(args))
            {
                Console.WriteLine("Invalid parameters, exiting");
                return;
            }

            AutoResetEvent[] autoEventArray = new AutoResetEvent[(int)CustomEvents.CustomEventMax];

            for (int i = 0; i < (int)CustomEvents.CustomEventMax; i++)
            {
                autoEventArray[i] = new AutoResetEvent(false);
            }

            // Constructing the Lync object attaches its listeners, so events can arrive and set
            // the exit event from here on.
            Lync lyncService = new Lync(autoEventArray[(int)CustomEvents.CustomEventExit], turnScreenOn , screenTimeout);
            int eventNum;
            while (RunningAsExe)
            {
                // Returns the index of the signalled event, which resets automatically once the
                // wait is released.
                eventNum = WaitHandle.WaitAny(autoEventArray);

                switch (eventNum)
                {
                    case (int)CustomEvents.CustomEventExit:
                        {
                            Console.WriteLine("Received exit event, exiting");
                            RunningAsExe = false;
                            break;
                        }
                }
            }
        }
    }


}
