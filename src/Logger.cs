/*
 * Routes log messages to the native side, which writes them to the MAXScript listener or to a
 * file, depending on a mode held both here and natively. Setting LoggingMode validates the mode
 * and forwards it. Setting LoggingFile forwards the path only when its directory exists. The
 * listener and file-path calls pick the Ansi or Unicode import by Root.Unicode, while messages
 * logged to a file always go through the Ansi import.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace VFBPlus2
{
    static class Logger
    {
        internal static class Mode { public const int NoLogging = 0, Listener = 1, File = 2; }

        [DllImport("VFBPlus2.dlx")]
        private static extern void SetLoggingMode(int mode);
        [DllImport("VFBPlus2.dlx", CharSet = CharSet.Ansi, EntryPoint = "SetLoggingFile")]
        private static extern void SetLoggingFileA(string file);
        [DllImport("VFBPlus2.dlx", CharSet = CharSet.Unicode, EntryPoint = "SetLoggingFile")]
        private static extern void SetLoggingFileW(string file);
        [DllImport("VFBPlus2.dlx", CharSet = CharSet.Ansi, EntryPoint = "VFBLogToFile")]
        private static extern void LogToFile(string message);
        [DllImport("VFBPlus2.dlx", CharSet = CharSet.Ansi, EntryPoint = "VFBLogToListener")]
        private static extern void LogtoListenerA(string message);
        [DllImport("VFBPlus2.dlx", CharSet = CharSet.Unicode, EntryPoint = "VFBLogToListener")]
        private static extern void LogtoListenerW(string message);


        private static int mode = 0;
        private static string loggingFile = null;

        public static int LoggingMode
        {
            get { return mode; }
            set 
            {
                // Only the three Mode values are accepted, and anything else throws before either
                // copy of the mode changes.
                if (value < 0 || value > 2)
                    throw new ArgumentException("Mode must be 0, 1 or 2.", "LoggingMode");

                mode = value; 
                SetLoggingMode(mode);
            }
        }

        public static string LoggingFile
        {
            get { return loggingFile; }
            set 
            {
                string directory = Path.GetDirectoryName(value);

                // Check for non-existent directory.
                if (!Directory.Exists(directory))
                {
                    // If logging mode is set to the bogus directory return to "Log to listener".
                    if (LoggingMode == Mode.File)
                    {
                        // The mode switches before the warning is logged, so the message reaches
                        // the listener instead of the unusable file.
                        LoggingMode = Mode.Listener;
                        Log(string.Format("Path {0} does not exist for log file. Reverting to logging to MAXScript listener.", directory));
                    }
                    return; // keep loggingFile unchanged
                }

                loggingFile = value;  
                SetLoggingFile(value);
            }
        }

        private static void SetLoggingFile(string file)
        {
            if (Root.Unicode)
            { 
                SetLoggingFileW(file); 
            }
            else 
            {
                SetLoggingFileA(file); 
            };
        }

        public static void Log(string message)
        {
            // With the mode at NoLogging the message is dropped and no native call is made.
            if (mode == Mode.Listener)
            {
                if (Root.Unicode) 
                {
                    LogtoListenerW(message);
                }
                else 
                {
                    LogtoListenerA(message);
                }
            }
            else if (mode == Mode.File) 
            {
                LogToFile(message);
            }
        }

        public static void Log(object value)
        {
            // value must not be null, since ToString is called on it directly.
            Log(value.ToString());
        }

        public static void Log(string format, params object[] values)
        {
            // The format is expanded here, so native code only receives the finished string.
            Log(string.Format(format, values));
        }
    }
}
