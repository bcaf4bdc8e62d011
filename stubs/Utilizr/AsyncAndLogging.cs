// Stands in for the maker's utility library: background execution and the file logger.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Utilizr.Async
{
    public static class AsyncHelper
    {
        // Runs the action on the thread pool; the callback runs after success or failure, and
        // EndExecute rethrows the action's exception. callbackOnBackgroundThread = false posts the
        // callback to the caller's synchronization context, when it has one.
        public static IAsyncResult BeginExecute(Action action, AsyncCallback callback = null, bool callbackOnBackgroundThread = true, object state = null)
        {
            Task task = Task.Factory.StartNew(_ => action(), state, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            if (callback != null)
            {
                SynchronizationContext context = callbackOnBackgroundThread ? null : SynchronizationContext.Current;
                task.ContinueWith(t =>
                {
                    if (context != null)
                        context.Post(_ => RunCallback(callback, t), null);
                    else
                        RunCallback(callback, t);
                }, TaskScheduler.Default);
            }
            return task;
        }

        private static void RunCallback(AsyncCallback callback, IAsyncResult result)
        {
            try
            {
                callback(result);
            }
            catch (Exception e)
            {
                Utilizr.Logging.Log.Exception("ASYNC", e);
            }
        }

        public static void EndExecute(IAsyncResult result)
        {
            ((Task)result).GetAwaiter().GetResult();
        }

        public static void WaitComplete(params IAsyncResult[] results)
        {
            foreach (IAsyncResult result in results)
                result.AsyncWaitHandle.WaitOne();
            foreach (IAsyncResult result in results)
                EndExecute(result);
        }
    }

    public static class Sleeper
    {
        public static void Sleep(int milliseconds)
        {
            System.Threading.Thread.Sleep(milliseconds);
        }
    }
}

namespace Utilizr.Logging
{
    public enum LoggingLevel
    {
        Debug,
        Info,
        Warning,
        Error,
    }

    public static class Log
    {
        private static readonly object Sync = new object();
        private static string _logFilePath;
        private static LoggingLevel _level = LoggingLevel.Info;

        public static void BasicConfigure(string logFilePath, LoggingLevel level)
        {
            lock (Sync)
            {
                _logFilePath = logFilePath;
                _level = level;
            }
        }

        public static void Info(string message)
        {
            Write(LoggingLevel.Info, null, message, null);
        }

        public static void Info(string format, params object[] args)
        {
            Write(LoggingLevel.Info, null, format, args);
        }

        public static void Info(string tag, string format, params object[] args)
        {
            Write(LoggingLevel.Info, tag, format, args);
        }

        public static void Warning(string tag, string format, params object[] args)
        {
            Write(LoggingLevel.Warning, tag, format, args);
        }

        public static void Error(string tag, string format, params object[] args)
        {
            Write(LoggingLevel.Error, tag, format, args);
        }

        public static void Exception(Exception ex)
        {
            Write(LoggingLevel.Error, null, ex?.ToString(), null);
        }

        public static void Exception(string tag, Exception ex)
        {
            Write(LoggingLevel.Error, tag, ex?.ToString(), null);
        }

        public static void Exception(string tag, Exception ex, string message)
        {
            Write(LoggingLevel.Error, tag, message + Environment.NewLine + ex, null);
        }

        private static void Write(LoggingLevel level, string tag, string format, object[] args)
        {
            if (level < _level)
                return;
            string message = format;
            if (args != null && args.Length > 0)
            {
                try
                {
                    message = string.Format(format, args);
                }
                catch (FormatException)
                {
                    message = format + " " + string.Join(", ", args.Select(a => Convert.ToString(a)));
                }
            }
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, tag == null ? string.Empty : tag + ": ", message);
            try
            {
                lock (Sync)
                {
                    string path = _logFilePath ?? System.IO.Path.Combine(Utilizr.Info.AppInfo.LogDirectory, "main.log");
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                    System.IO.File.AppendAllText(path, line + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}

namespace Utilizr.Logable
{
    public static class LogableExtensions
    {
        // "TAG".Info("text {0}", arg) logs under the tag.
        public static void Info(this string tag, string format, params object[] args)
        {
            Utilizr.Logging.Log.Info(tag, format, args);
        }
    }
}
