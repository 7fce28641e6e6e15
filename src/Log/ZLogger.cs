/*
 * Static front end over log4net that also writes plain, timestamped text files. Initialize stores
 * the file-name prefix in the log4net global context and loads ZLogger.config from the assembly's
 * folder, watching it for changes. Each level method prefixes the entry with the caller's class
 * and method name. Operation and Trace also append a timestamped line to the fixed operation log;
 * Trace adds it to the optional trace file too, and both raise OnOperation with that line.
 * Rotation prunes old files from the debug appender's folder.
 */
using System;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using System.Reflection;
using System.Diagnostics;
using log4net.Config;
using System.IO;
using System.Runtime.CompilerServices;

namespace WelmeTor.Log
{
    public static class ZLogger
    {
        private const string PREFIX_KEY_NAME = "filePrefix";
        private const string LOG_FORMAT = "{0}.{1}, {2}";

        private static SynchronizedTextFileWriter s_operationLog = new SynchronizedTextFileWriter();
        private static SynchronizedTextFileWriter s_traceLog = new SynchronizedTextFileWriter();

        /// <summary>
        /// Raised with a null sender and the same timestamped line that is written to the files.
        /// </summary>
        public static event EventHandler<string> OnOperation;

        /// <summary>
        /// The const folder is declared further down, but consts are compile-time values, so this
        /// initializer already sees it.
        /// </summary>
        private static string OPERATIONLOG_FILEPATH = Path.Combine(OPERATIONLOG_FOLDERPATH, "Operation.log");
        private const string LOG_DATETIME_FORMAT = "yyyy/MM/dd HH:mm:ss:fff";

        static string s_traceLogFilePath = string.Empty;

        private const string OPERATIONLOG_FOLDERPATH = "C:/Users/Public/Documents/DRAVONOR/ALREVIO/Log/Operation";
        
        public static void Initialize(string logName)
        {
            GlobalContext.Properties[PREFIX_KEY_NAME] = logName;
            XmlConfigurator.ConfigureAndWatch(new FileInfo(Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName + "\\ZLogger.config"));
        }

        public static void SetTraceLogFilePath(string filePath)
        {
            // An empty or null path turns the extra trace file off.
            s_traceLogFilePath = filePath;
        }

        public static void Rotation()
        {
            RotateDebugFile();
        }

        public static void Debug(object obj, [CallerMemberName] string methodName = null)
        {
            string log = string.Format(LOG_FORMAT, GetClassName(), methodName, obj.ToString());

            Instance.Debug(log);
        }

        public static void Info(object obj, [CallerMemberName] string methodName = null)
        {
            string log = string.Format(LOG_FORMAT, GetClassName(), methodName, obj.ToString());

            Instance.Info(log);
        }

        public static void Warn(object obj, [CallerMemberName] string methodName = null)
        {
            string log = string.Format(LOG_FORMAT, GetClassName(), methodName, obj.ToString());

            Instance.Warn(log);
        }

        public static void Error(object obj, [CallerMemberName] string methodName = null)
        {
            string log = string.Format(LOG_FORMAT, GetClassName(), methodName, obj.ToString());

            Instance.Error(log);
        }

        public static void Operation(object obj, [CallerMemberName] string methodName = null)
        {
            string log = string.Format(LOG_FORMAT, GetClassName(), methodName, obj.ToString());

            Instance.Info(log);

            string message = $"{DateTime.Now.ToString(LOG_DATETIME_FORMAT)}, {obj.ToString()}";

            s_operationLog.Write(OPERATIONLOG_FILEPATH, message);

            OnOperation?.Invoke(null, message);
        }

        public static void Trace(object obj, [CallerMemberName] string methodName = null)
        {
            string log = string.Format(LOG_FORMAT, GetClassName(), methodName, obj.ToString());

            // Trace entries go to log4net at Info level.
            Instance.Info(log);

            string message = $"{DateTime.Now.ToString(LOG_DATETIME_FORMAT)}, {obj.ToString()}";

            s_operationLog.Write(OPERATIONLOG_FILEPATH, message);

            if (string.IsNullOrEmpty(s_traceLogFilePath) == false)
            {
                s_traceLog.Write(s_traceLogFilePath, message);
            }

            OnOperation?.Invoke(null, message);

        }

        private static ILog Instance
        {
            get
            {
                // Always the logger for the ZLogger type itself, looked up on each call.
                return LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            }
        }

        private static string GetClassName()
        {
            // Frame 0 is this method and frame 1 is the public logging method, so frame 2 is the
            // caller whose class is reported. Called from anywhere else, this reports a different
            // frame.
            StackFrame stackFrame = new StackFrame(2);
            return stackFrame.GetMethod().ReflectedType.Name;
        }

        private static void RotateDebugFile()
        {
            // Needs a root appender named DebugFileAppender that is a FileAppender; every file in
            // that appender's folder is checked.
            FileAppender debugAppender = ((Hierarchy)Instance.Logger.Repository).Root.GetAppender("DebugFileAppender") as FileAppender;
            string directoryPath = Path.GetDirectoryName(debugAppender.File);
            var files = Directory.GetFiles(directoryPath);

            var now = DateTime.Now;
            foreach (var file in files)
            {
                var filename = Path.GetFileNameWithoutExtension(file);
                var fileArray = filename.Split('_');
                DateTime lastWriteTime;
                try
                {
                    // The text before the first '_' must be a yyyyMMdd date. It parses to midnight
                    // of that day, and the file is deleted once 14 days have passed since that
                    // midnight.
                    lastWriteTime = DateTime.ParseExact(fileArray[0], "yyyyMMdd", null);
                    if (lastWriteTime.AddDays(14) < now)
                    {
                        File.Delete(file);
                    }
                }
                catch
                {
                    // A name that does not start with such a date is deleted as well.
                    File.Delete(file);
                }
            }
        }

        public static void DeleteOperarionLogFile()
        {
            DirectoryInfo dir = new DirectoryInfo(OPERATIONLOG_FOLDERPATH);

            // Each file is deleted on its own and failures are ignored. A missing folder makes
            // GetFiles throw DirectoryNotFoundException.
            foreach (var file in dir.GetFiles())
            {
                try
                {
                    file.Delete();
                }
                catch { }
            }
        }
    }
}
