using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Appends trace output, time-stamped, to the shared log file; several PritaTo processes may
    /// write the same file, so it is opened for each write with shared access. The listener's
    /// Name is the log path, which is how callers find an existing one.
    /// </summary>
    public class DiagnosticsLogTraceListener : TraceListener
    {
        private readonly object _lock = new object();
        private readonly string _path;

        public DiagnosticsLogTraceListener(string path)
            : base(path)
        {
            _path = path;
        }

        public override void Write(string message)
        {
            WriteLine(message);
        }

        public override void WriteLine(string message)
        {
            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + Process.GetCurrentProcess().Id + "] " + message + Environment.NewLine;
            lock (_lock)
            {
                try
                {
                    using (var stream = new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                    {
                        var bytes = Encoding.UTF8.GetBytes(line);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
