/*
 * Wakes the display whenever the client reports an incoming call, an instant message or a new
 * conversation, then waits to see whether anyone actually uses the machine. Each of those events
 * funnels into one handler that, if activation is enabled, injects a small mouse movement and
 * records the system's last-input tick. It then blocks the event thread for the configured number
 * of seconds and reads the tick again. If the tick is unchanged it requests a system suspend;
 * otherwise it signals the exit event shared with the caller. The activity handlers are attached
 * on sign-in and detached on sign-out, and session lock and unlock are only logged.
 */
using System;
using Microsoft.Lync.Model.Conversation;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace LyncConsole
{
    /// <summary>
    /// Matches the native last-input record. cbSize must hold the struct's size before the query,
    /// and dwTime receives the tick count, in milliseconds, of the last input.
    /// </summary>
    struct LASTINPUTINFO
    {
        public uint cbSize;
        public uint dwTime;
    }

    class Lync
    {
        [DllImport("user32.dll")]
        static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, UIntPtr dwExtraInfo);

        [DllImport("User32.dll", SetLastError = true)]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        [DllImport("Kernel32.dll")]
        static extern uint GetLastError();

        private const int MOUSEEVENTF_MOVE = 0x0001;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MONITORPOWER = 0xF170;
        private const int MonitorTurnOn = -1;
        private const int MonitorShutoff = 2;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sequential layout matching the native mouse-input record read by SendInput.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct MOUSEINPUT
        {
            public Int32 dx;
            public Int32 dy;
            public UInt32 MouseData;
            public UInt32 dwFlags;
            public UInt32 Time;
            public IntPtr ExtraInfo;
        }

        /// <summary>
        /// Defines the KeyboardInputHeader type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct KEYBDINPUT
        {
            public UInt16 Vk;
            public UInt16 Scan;
            public UInt32 Flags;
            public UInt32 Time;
            public IntPtr ExtraInfo;
        }

        /// <summary>
        /// Defines the HardwareInputHeader type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct HARDWAREINPUT
        {
            public UInt32 Msg;
            public UInt16 ParamL;
            public UInt16 ParamH;
        }

        /// <summary>
        /// All three members start at offset 0, so this acts like the native input union and is as
        /// large as its largest member. SendInput is passed Marshal.SizeOf(INPUT), which must equal
        /// the native size or the call fails.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct MOUSEKEYBDHARDWAREINPUT
        {
            [FieldOffset(0)]
            public MOUSEINPUT Mouse;

            [FieldOffset(0)]
            public KEYBDINPUT Keyboard;

            [FieldOffset(0)]
            public HARDWAREINPUT Hardware;
        }
        /// <summary>
        /// Type 0 selects the Mouse member of Data, which is the only one Wake fills in.
        /// </summary>
        internal struct INPUT
        {
            public UInt32 Type;
            public MOUSEKEYBDHARDWAREINPUT Data;
        }

        [DllImport("user32.dll")]
        static extern uint SendInput(uint numberOfInputs, INPUT[] inputs, int sizeOfInputStructure);

        /// <summary>
        /// Owned by the caller. Setting it ends the program's wait loop.
        /// </summary>
        AutoResetEvent mExitEvent;
        bool mActivateScreen;

        /// <summary>
        /// In seconds. TurnScreenOn multiplies it by 1000 for Thread.Sleep, so 30 becomes 30000 ms.
        /// </summary>
        int mScreenTimeout;

        /// <summary>
        /// Listeners are attached before the constructor returns, so handlers can run on other
        /// threads as soon as construction finishes.
        /// </summary>
        public Lync(AutoResetEvent exitEvent, bool activateScreen , int screenTimeout)
        {
            mExitEvent = exitEvent;
            mActivateScreen = activateScreen;
            mScreenTimeout = screenTimeout;
            mLyncService = new LyncService();

            StartListners();
        }

       

        private void OnSessionSwitch(object sender,SessionSwitchEventArgs e)
        {
            if (e.Reason == SessionSwitchReason.SessionLock)
            {
                Console.WriteLine("Received session lock event.");
            }
            else if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                Console.WriteLine("Received session unlock event.");
            }


        }

        /// <summary>
        /// ClientSignedIn is attached only here, so it stays attached for the object's lifetime and
        /// can restore the other handlers after any sign-out.
        /// </summary>
        public void StartListners()
        {
            mLyncService.NewCall += new EventHandler<NewIncomingCallEventArgs>(OnIncomingCall);
            mLyncService.NewInstantMessage += new EventHandler<NewInstantMessageEventArgs>(OnNewInstantMessage);
            mLyncService.NewConversation += OnNewConversation;
            mLyncService.ClientSignedOut += OnClientSignedOut;
            mLyncService.ClientSignedIn += OnClientSignedIn;

            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(OnSessionSwitch);
        }

        /// <summary>
        /// Detaches only the three activity handlers, so calls and messages are ignored while
        /// signed out.
        /// </summary>
        private void OnClientSignedOut()
        {
            mLyncService.NewCall -= OnIncomingCall;
            mLyncService.NewInstantMessage -= OnNewInstantMessage;
            mLyncService.NewConversation -= OnNewConversation;
        }

        private void OnClientSignedIn()
        {
            // Detached first: a sign-in with no sign-out before it, as when the program starts
            // while the client is signed out, must not attach them a second time.
            OnClientSignedOut();
            mLyncService.NewCall += new EventHandler<NewIncomingCallEventArgs>(OnIncomingCall);
            mLyncService.NewInstantMessage += new EventHandler<NewInstantMessageEventArgs>(OnNewInstantMessage);
            mLyncService.NewConversation += OnNewConversation;
            // Removing before adding leaves one ClientSignedOut subscription instead of stacking a
            // new one on each sign-in.
            mLyncService.ClientSignedOut -= OnClientSignedOut;
            mLyncService.ClientSignedOut += OnClientSignedOut;
        }
        
        /// <summary>
        /// Shared by all three triggers. With activation disabled, every event is ignored.
        /// </summary>
        private void OnIMOrCall()
        {
            if (mActivateScreen)
            {
                TurnScreenOn();
            }
        }

        private void OnIncomingCall(object sender, NewIncomingCallEventArgs e)
        {
            OnIMOrCall();
        }

        private void OnNewConversation()
        {
            OnIMOrCall();
        }

        private void OnNewInstantMessage(object sender, NewInstantMessageEventArgs e)
        {
            OnIMOrCall();
        }

        /// <summary>
        /// Sends two relative moves in one SendInput call, +100,+100 and then -100,-100. This
        /// registers as user input, which wakes the display and updates the last-input tick.
        /// </summary>
        private void Wake()
        {
            INPUT moveAway = new INPUT();
            INPUT moveBack = new INPUT();
            moveAway.Type = 0; /// input type mouse
            moveAway.Data.Mouse.MouseData = 0;
            moveAway.Data.Mouse.dx = 100;
            moveAway.Data.Mouse.dy = 100;
            moveAway.Data.Mouse.dwFlags = MOUSEEVENTF_MOVE;
            moveBack.Type = 0;
            moveBack.Data.Mouse.MouseData = 0;
            moveBack.Data.Mouse.dx = -100;
            moveBack.Data.Mouse.dy = -100;
            moveBack.Data.Mouse.dwFlags = MOUSEEVENTF_MOVE;
            INPUT[] inputs = new INPUT[] { moveAway, moveBack };
            SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(typeof(INPUT)));
        }

        /// <summary>
        /// Throws with the Win32 error code if the query fails. The returned tick is compared for
        /// equality only, never as a duration.
        /// </summary>
        public long GetLastInputTime()
        {
            LASTINPUTINFO lastInPut = new LASTINPUTINFO();
            lastInPut.cbSize = (uint)Marshal.SizeOf(lastInPut);
            
            if (!GetLastInputInfo(ref lastInPut))
            {
                throw new Exception(Marshal.GetLastWin32Error().ToString());
            }

            return lastInPut.dwTime;

        }

        /// <summary>
        /// Example with a timeout of 30: Wake runs, the tick T of the injected input is read, and
        /// the thread sleeps 30000 ms. Any key press or mouse move in that window changes the tick,
        /// so the exit event is set. If T is still current, the system is suspended.
        /// </summary>
        private void TurnScreenOn()
        {           

            Console.WriteLine("Time of wake {0}, mScreenTimeout = {1}", DateTime.Now, mScreenTimeout);

            Wake();

            // Read right after Wake so the baseline is the injected input itself, not older
            // activity.
            long virtualFirstEventInQueue = GetLastInputTime();

            Console.WriteLine("virtual event was at " + virtualFirstEventInQueue);

            // Blocks the thread that raised the event for the whole timeout.
            Thread.Sleep(mScreenTimeout * 1000);

            if (virtualFirstEventInQueue == GetLastInputTime())
            {
                Console.WriteLine("we can go back to sleep now");
                Console.WriteLine("Time of screen off {0}", DateTime.Now);

                TurnScreenOff();
                
            }
            else
            {
                Console.WriteLine("user interaction detected time of last event was " + GetLastInputTime());
                // Signalling the exit event makes Main leave its loop and end the program.
                mExitEvent.Set();
            }
        }

        [DllImport("Powrprof.dll", SetLastError = true)]
        static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);

        private void SuspendThreadProc()
        {
            SetSuspendState(false, true, false);
        }
        private void GotToSleepNow()
        {
            Thread susupendThread = new Thread(SuspendThreadProc);
            susupendThread.Start();
        }

        /// <summary>
        /// Requests sleep, since hibernate is false, with forceCritical set. It suspends the whole
        /// system rather than just powering the display down.
        /// </summary>
        private void TurnScreenOff()
        {
            SetSuspendState(false,true,false);
        }


        /// <summary>
        /// Assigned in the constructor before StartListners, which subscribes to it.
        /// </summary>
        private LyncService mLyncService;
    }
}
