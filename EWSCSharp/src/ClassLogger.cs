using System;
using System.IO;


namespace EWSCSharp
{
    /// <summary>
    /// Appends time-stamped lines to one log file; safe to call from several threads.
    /// </summary>
    public class ClassLogger
    {
        private readonly string _path;
        private readonly object _lock = new object();

        public ClassLogger(string path)
        {
            _path = path;
        }

        public void Log(string text, string detail)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text;
            if (!string.IsNullOrEmpty(detail)) {
                line += " " + detail;
            }

            lock (_lock) {
                File.AppendAllText(_path, line + Environment.NewLine);
            }
        }
    }
}
