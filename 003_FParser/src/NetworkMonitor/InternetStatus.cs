/*
 * Polls the system's connected state through wininet's InternetGetConnectedState and reports each
 * change to InternetChanged. InitInternetStatus starts a timer that checks every 500 ms and also
 * runs one check straight away. Call StopInternetStatus only after InitInternetStatus, because
 * that is what sets Listener.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace NetworkMonitor
{
    static class InternetStatus
    {
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        public static bool HasInternet()
        {
            return InternetGetConnectedState(out _, 0);
        }

        public static void InitInternetStatus()
        {
            Listener = new Timer(CheckInternet, null, 0, 500);
            CheckInternet(null);
        }

        private static void CheckInternet(object state)
        {
            var now = HasInternet();
            // HasInternetLast starts as null, so the first check always fires InternetChanged with
            // the current state.
            if (now != HasInternetLast)
            {
                HasInternetLast = now;
                InternetChanged?.Invoke(HasInternetLast.Value);
            }
        }

        private static Timer Listener;

        public static Boolean? HasInternetLast;

        public static Action<bool> InternetChanged;

        public static void StopInternetStatus()
        {
            Listener.Dispose();
        }
    }
}
