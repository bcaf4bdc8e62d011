/*
 * Holds the app version and two shared objects created on first use. AppState is built with a new
 * MacVPNController, a MacUpdateHandler and version 1.1.4. HelperClient is the VPNHelperClient used
 * by the controller, the updater and the OpenVPN helper. PrepareToDestroy stops OpenVPN processes
 * and closes the helper connection.
 */
using System;
using AppKit;
using libVPNNative;
using VPNShared;
using VPNShared.SoftwareUpdate;

namespace Engine.Mac
{
    public static class VPNApp
    {
        public const int VERSION_MAJOR = 1;
        public const int VERSION_MINOR = 1;
        public const int VERSION_BUILD = 4;
        public static string VERSION_STRING => $"{VERSION_MAJOR}.{VERSION_MINOR}.{VERSION_BUILD}";

        private static AppState _appState;
        public static AppState AppState
        {
            get
            {
                if (_appState == null)
                {
                    _appState = new AppState(new MacVPNController(), new MacUpdateHandler(), new Version(VERSION_MAJOR, VERSION_MINOR, VERSION_BUILD));
                }

                return _appState;
            }
        }
        
        private static VPNHelperClient _helperClient;

        public static VPNHelperClient HelperClient
        {
            get
            {
                return _helperClient != null ? _helperClient : _helperClient = new VPNHelperClient();
            }
        }

        public static void PrepareToDestroy()
        {
            // Uses the field rather than the property, so shutdown never creates a client just to
            // close it; errors from stopping the processes are ignored.
            _helperClient?.StopAllOpenVPNProcesses((ex) => {  });
            _helperClient?.InvalidateHelperToolConnection(); // XPC connection
        }
    }
}
