/*
 * Reads Remote Desktop session details from the Windows Terminal Services API through P/Invoke and
 * maps them into managed objects. GetAllSessionInfo enumerates the sessions on the local server,
 * while GetSessionInfo and QuerySession look up the session that owns the current process. All
 * three rely on GetWtsSessionInfo or QuerySessionInfo. These call WTSQuerySessionInformation once
 * per information class and turn each returned native buffer into an integer, a string or a
 * struct. Buffers from the native API are released with WTSFreeMemory once read, and handles
 * opened with WTSOpenServer are closed in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace selbeVio.Common.ClientTools
{
    internal class WtsApi
    {
        /// <summary>
        /// Returns nonzero on success and fills ppSessionInfo with an array of pCount session
        /// entries. GetAllSessionInfo walks that array and then frees it with WTSFreeMemory.
        /// </summary>
        [DllImport("wtsapi32.dll")]
        static extern int WTSEnumerateSessions(
            IntPtr hServer,
            [MarshalAs(UnmanagedType.U4)] int Reserved,
            [MarshalAs(UnmanagedType.U4)] int Vesrion,
            ref IntPtr ppSessionInfo,
            [MarshalAs(UnmanagedType.U4)] ref int pCount);

        /// <summary>
        /// Each successful call hands back a newly allocated buffer whose layout depends on the
        /// info class. The callers read it and then pass it to WTSFreeMemory. The byte count
        /// returned in iBytesReturned is not used by any caller.
        /// </summary>
        [DllImport("wtsapi32.dll", EntryPoint = "WTSQuerySessionInformation", CallingConvention = CallingConvention.StdCall)]
        extern static Boolean WTSQuerySessionInformation(
            System.IntPtr pServer,
            Int32 iSessionId,
            WTS_INFO_CLASS oWTSInfoClass,
            ref System.IntPtr pBuffer,
            ref UInt32 iBytesReturned);

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory", CallingConvention = CallingConvention.StdCall)]
        extern static void CopyMemory(
            System.Int32 Destination,
            System.IntPtr Source,
            UInt32 Length);

        [DllImport("wtsapi32.dll", CallingConvention = CallingConvention.StdCall)]
        extern static void WTSFreeMemory(System.IntPtr pMemory);

        [DllImport("wtsapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        extern static IntPtr WTSOpenServer(String pServerName);

        [DllImport("wtsapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        extern static void WTSCloseServer(IntPtr hServer);

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        extern static int GetCurrentProcessId();

        /// <summary>
        /// Paired with GetCurrentProcessId to find the session that runs this process. A false
        /// result makes GetSessionInfo and QuerySession skip every query.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        extern static bool ProcessIdToSessionId(int processID, ref int sessionID);

        #region Structures
        /// <summary>
        /// Members take the implicit values 0 through 9 in declared order. GetWtsSessionInfo casts
        /// the raw 32-bit connect state straight to this enum, so reordering members would change
        /// the meaning of every stored state.
        /// </summary>
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit,
        }

        /// <summary>
        /// These explicit numbers are passed to the native call as is. QuerySessionInfo also picks
        /// how to read each buffer from them, as a 16-bit number, a 32-bit number or ANSI text.
        /// </summary>
        public enum WTS_INFO_CLASS
        {
            WTSInitialProgram = 0,
            WTSApplicationName = 1,
            WTSWorkingDirectory = 2,
            WTSOEMId = 3,
            WTSSessionId = 4,
            WTSUserName = 5,
            WTSWinStationName = 6,
            WTSDomainName = 7,
            WTSConnectState = 8,
            WTSClientBuildNumber = 9,
            WTSClientName = 10,
            WTSClientDirectory = 11,
            WTSClientProductId = 12,
            WTSClientHardwareId = 13,
            WTSClientAddress = 14,
            WTSClientDisplay = 15,
            WTSClientProtocolType = 16,
            WTSIdleTime = 17,
            WTSLogonTime = 18,
            WTSIncomingBytes = 19,
            WTSOutgoingBytes = 20,
            WTSIncomingFrames = 21,
            WTSOutgoingFrames = 22,
        }

        /// <summary>
        /// Sequential layout lets PtrToStructure read one entry at a time, with GetAllSessionInfo
        /// stepping by Marshal.SizeOf of this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct WTS_SESSION_INFO
        {
            public Int32 SessionID;
            [MarshalAs(UnmanagedType.LPStr)]
            public String WinsWorkstationName;
            public WTS_CONNECTSTATE_CLASS State;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct WTS_CLIENT_ADDRESS
        {
            public Int32 AddressFamily;
            /// <summary>
            /// The 20 address bytes sit inline in the struct. Only bytes 2 through 5 are later
            /// formatted as a dotted address.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public Byte[] Address;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct WTS_CLIENT_DISPLAY
        {
            public Int32 HorizontalResolution;
            public Int32 VerticalResolution;
            public Int32 ColorDepth;
        }

        /// <summary>
        /// String fields start as empty strings, so a field that is never queried or whose query
        /// fails reads as empty, not null. ClientAddress and ClientName on the "Console" station
        /// are examples.
        /// </summary>
        public class WtsSessionInfo
        {
            public Int32 SessionId;
            public String InitialProgram = String.Empty;
            public String ApplicationName = String.Empty;
            public String WorkingDirectory = String.Empty;
            public String UserName = String.Empty;
            public String WinStationName = String.Empty;
            public String DomainName = String.Empty;
            public WTS_CONNECTSTATE_CLASS ConnectState;
            public Int32 ClientBuildNumber = 0;
            public String ClientName = String.Empty;
            public String ClientDirectory = String.Empty;
            public Int32 ClientProductId = 0;
            public Int32 ClientHardwareId = 0;
            public String ClientAddress = String.Empty;
            public WTS_CLIENT_DISPLAY ClientDisplay;
            public Int32 ClientProtocolType = 0;
        }

        #endregion

        #region Functions
        /// <summary>
        /// Returns one entry per enumerated session, or an empty list if enumeration fails.
        /// </summary>
        public static List<WtsSessionInfo> GetAllSessionInfo()
        {
            Int32 retVal = 0;
            Int32 dataSize = 0;
            Int32 sessionCount = 0;
            Int64 dataOffset = 0;
            IntPtr serverHandle = IntPtr.Zero;
            IntPtr ppSessionInfo = IntPtr.Zero;
            List<WtsSessionInfo> infoList = new List<WtsSessionInfo>();
            WTS_SESSION_INFO oSessionInfo = new WTS_SESSION_INFO();

            try
            {
                dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                // A zero server handle addresses the local server, so no WTSOpenServer or
                // WTSCloseServer call is needed here. Reserved is 0 and the version is 1.
                retVal = WTSEnumerateSessions(serverHandle, 0, 1, ref ppSessionInfo, ref sessionCount);
                if (retVal != 0)
                {
                    dataOffset = ppSessionInfo.ToInt64();
                    for (int i = 0; i < sessionCount; i++)
                    {
                        oSessionInfo = (WTS_SESSION_INFO)Marshal.PtrToStructure((System.IntPtr)dataOffset, typeof(WTS_SESSION_INFO));
                        // Advances to the next array entry. For example, with a dataSize of 24,
                        // the third entry (i = 2) is read at the array start plus 48.
                        dataOffset += dataSize;
                        infoList.Add(GetWtsSessionInfo(serverHandle, oSessionInfo.SessionID));
                    }
                }
            }finally
            {
                // ppSessionInfo only holds an allocated array when enumeration succeeded, so the
                // free is tied to that same result.
                if(retVal != 0)
                    WTSFreeMemory(ppSessionInfo);
            }

            return infoList;
        }

        /// <summary>
        /// Returns a default WtsSessionInfo, with SessionId 0 and empty strings, when either the
        /// session lookup or WTSOpenServer fails.
        /// </summary>
        public static WtsSessionInfo GetSessionInfo()
        {
            WtsSessionInfo retVal = new WtsSessionInfo();
            int currentPid = GetCurrentProcessId();
            Int32 sessionId = 0;
            IntPtr serverHandle = IntPtr.Zero;

            if (ProcessIdToSessionId(currentPid, ref sessionId))
            {
                // The handle is closed in the finally block even if a query inside
                // GetWtsSessionInfo throws.
                serverHandle = WTSOpenServer(String.Empty);
                if (serverHandle != IntPtr.Zero)
                {
                    try
                    {
                        retVal = GetWtsSessionInfo(serverHandle, sessionId);
                    }
                    finally
                    {
                        WTSCloseServer(serverHandle);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the requested value for the current process's session as text, or an empty
        /// string when the session lookup, the server open or the query fails.
        /// </summary>
        public static String QuerySession(WTS_INFO_CLASS wtsInfoClass)
        {
            String retVal = String.Empty;
            Int32 pid = GetCurrentProcessId();
            Int32 sessionId = 0;
            UInt32 retLen = 0;
            IntPtr serverHandle = IntPtr.Zero;
            IntPtr ppBuffer = IntPtr.Zero;
            WTS_CLIENT_ADDRESS oBuf = new WTS_CLIENT_ADDRESS();
            WTS_CLIENT_DISPLAY oWTSCD = new WTS_CLIENT_DISPLAY();

            if (ProcessIdToSessionId(pid, ref sessionId))
            {
                serverHandle = WTSOpenServer(String.Empty);
                if(serverHandle != IntPtr.Zero)
                {
                    try
                    {
                        if (wtsInfoClass == WTS_INFO_CLASS.WTSClientAddress)
                        {
                            if (WTSQuerySessionInformation(serverHandle, sessionId, WTS_INFO_CLASS.WTSClientAddress, ref ppBuffer, ref retLen))
                            {
                                oBuf = new WTS_CLIENT_ADDRESS();
                                oBuf = (WTS_CLIENT_ADDRESS)Marshal.PtrToStructure(ppBuffer, oBuf.GetType());
                                retVal = String.Format("{0}.{1}.{2}.{3}", oBuf.Address[2], oBuf.Address[3], oBuf.Address[4], oBuf.Address[5]);
                                WTSFreeMemory(ppBuffer);
                                ppBuffer = IntPtr.Zero;
                            }
                        }
                        else if (wtsInfoClass == WTS_INFO_CLASS.WTSClientDisplay)
                        {
                            if (WTSQuerySessionInformation(serverHandle, sessionId, WTS_INFO_CLASS.WTSClientDisplay, ref ppBuffer, ref retLen))
                            {
                                oWTSCD = new WTS_CLIENT_DISPLAY();
                                oWTSCD = (WTS_CLIENT_DISPLAY)Marshal.PtrToStructure(ppBuffer, oWTSCD.GetType());
                                retVal = String.Format("Client color depth={0}, Client vertical resolution={1}, Client horizontal resolution={2}", oWTSCD.ColorDepth, oWTSCD.VerticalResolution, oWTSCD.HorizontalResolution);
                                WTSFreeMemory(ppBuffer);
                                ppBuffer = IntPtr.Zero;
                            }
                        }
                        else
                            retVal = Convert.ToString(QuerySessionInfo(serverHandle, sessionId, wtsInfoClass));
                    }finally
                    {
                        WTSCloseServer(serverHandle);
                    }
                   
                }
            }

            return retVal;
        }
        #endregion

        /// <summary>
        /// Builds a full WtsSessionInfo for one session on an already opened server handle. Each
        /// field costs a separate native query. The display and address classes need struct
        /// marshalling, so they are read directly here instead of through QuerySessionInfo.
        /// </summary>
        private static WtsSessionInfo GetWtsSessionInfo(IntPtr server, int session)
        {
            IntPtr ppBuffer = IntPtr.Zero;
            UInt32 retLen = 0;
            WTS_CLIENT_ADDRESS oBuf = new WTS_CLIENT_ADDRESS();
            WTS_CLIENT_DISPLAY oWTSCD = new WTS_CLIENT_DISPLAY();
            WtsSessionInfo oSessionInfo = new WtsSessionInfo()
            {
                InitialProgram = Convert.ToString(QuerySessionInfo(server, session, WTS_INFO_CLASS.WTSInitialProgram)),
                ApplicationName = Convert.ToString(QuerySessionInfo(server, session, WTS_INFO_CLASS.WTSApplicationName)),
                WorkingDirectory = Convert.ToString(QuerySessionInfo(server, session, WTS_INFO_CLASS.WTSWorkingDirectory)),
                UserName = Convert.ToString(QuerySessionInfo(server, session, WTS_INFO_CLASS.WTSUserName)),
                WinStationName = Convert.ToString(QuerySessionInfo(server, session, WTS_INFO_CLASS.WTSWinStationName)),
                DomainName = Convert.ToString(QuerySessionInfo(server, session, WTS_INFO_CLASS.WTSDomainName)),
                ConnectState = (WTS_CONNECTSTATE_CLASS)Convert.ToInt32(QuerySessionInfo(server, session, WTS_INFO_CLASS.WTSConnectState)),
                ClientDirectory = Convert.ToString(QuerySessionInfo(server, session, WTS_INFO_CLASS.WTSClientDirectory)),
                SessionId = Convert.ToInt32(QuerySessionInfo(server, session, WTS_INFO_CLASS.WTSSessionId)),
                ClientBuildNumber = Convert.ToInt32(QuerySessionInfo(server, session, WTS_INFO_CLASS.WTSClientBuildNumber)),
                ClientProductId = Convert.ToInt32(QuerySessionInfo(server, session, WTS_INFO_CLASS.WTSClientProductId)),
                ClientHardwareId = Convert.ToInt32(QuerySessionInfo(server, session, WTS_INFO_CLASS.WTSClientHardwareId)),
                ClientProtocolType = Convert.ToInt32(QuerySessionInfo(server, session, WTS_INFO_CLASS.WTSClientProtocolType)),
            };

            // If the display query fails, ClientDisplay keeps its default of all-zero resolution
            // and color depth.
            if (WTSQuerySessionInformation(server, session, WTS_INFO_CLASS.WTSClientDisplay, ref ppBuffer, ref retLen))
            {
                oWTSCD = (WTS_CLIENT_DISPLAY)Marshal.PtrToStructure(ppBuffer, oWTSCD.GetType());
                oSessionInfo.ClientDisplay = oWTSCD;
                WTSFreeMemory(ppBuffer);
                ppBuffer = IntPtr.Zero;
            }

            // For the session whose station name is "Console", no address or client name is
            // queried, so ClientAddress and ClientName stay empty.
            if (oSessionInfo.WinStationName != "Console")
            {
                if (WTSQuerySessionInformation(server, session, WTS_INFO_CLASS.WTSClientAddress, ref ppBuffer, ref retLen))
                {
                    oBuf = (WTS_CLIENT_ADDRESS)Marshal.PtrToStructure(ppBuffer, oBuf.GetType());
                    oSessionInfo.ClientAddress = String.Format("{0}.{1}.{2}.{3}", oBuf.Address[2], oBuf.Address[3], oBuf.Address[4], oBuf.Address[5]);
                    WTSFreeMemory(ppBuffer);
                    ppBuffer = IntPtr.Zero;
                }

                oSessionInfo.ClientName = Convert.ToString(QuerySessionInfo(server, session, WTS_INFO_CLASS.WTSClientName));
            }

            return oSessionInfo;
        }

        /// <summary>
        /// Reads one info class from the session and returns it as an Int32 for the numeric
        /// classes, or as a string for all others. If the native query fails, it returns an empty
        /// string.
        /// </summary>
        private static Object QuerySessionInfo(IntPtr server, Int32 session, WTS_INFO_CLASS wtsInfoClass)
        {
            String retVal = String.Empty;
            IntPtr ppBuffer = IntPtr.Zero;
            UInt32 retLen = 0;

            if (WTSQuerySessionInformation(server, session, wtsInfoClass, ref ppBuffer, ref retLen))
            {
                // The return inside this try evaluates the read first, and only then does the
                // finally free the buffer. This ordering keeps the read valid.
                try
                {
                    // Any further class whose buffer holds a 16- or 32-bit integer must be added here,
                    // or its value would be read as text.
                    if (wtsInfoClass == WTS_INFO_CLASS.WTSClientProductId || wtsInfoClass == WTS_INFO_CLASS.WTSClientProtocolType)
                        return (Int32)(UInt16)Marshal.ReadInt16(ppBuffer);
                    else if (wtsInfoClass == WTS_INFO_CLASS.WTSSessionId || wtsInfoClass == WTS_INFO_CLASS.WTSClientBuildNumber || wtsInfoClass == WTS_INFO_CLASS.WTSClientHardwareId || wtsInfoClass == WTS_INFO_CLASS.WTSConnectState)
                        return Marshal.ReadInt32(ppBuffer);
                    else
                        return Marshal.PtrToStringAnsi(ppBuffer);

                }finally
                {
                    WTSFreeMemory(ppBuffer);
                    ppBuffer = IntPtr.Zero;
                }
            }

            // Only reached when WTSQuerySessionInformation fails, so callers receive an empty
            // string in that case.
            return retVal;
        }
    }
}
