/*
 * Appends timestamped trace lines to a per-day log file under a "trace" folder beside the
 * application, but only when an ini file next to the application enables tracing. Every public
 * Trace overload first calls checkTrace, which reads the ini setting once per process and caches
 * the result. AddText then calls ResetFileName, which picks the day's file name and prunes old
 * logs whenever the date changes. All state is static and shared across callers.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace JalviNix
{
    [ComVisible(false)]
    public class SeldaraTrace
    {
        static string traceFileName = string.Empty;
        static DateTime dateRenewFile = DateTime.Today;
        static bool needTrace = false;
        static bool checkNeedTrace = true;

        static void ResetFileName()
        {
            // Captured once so the one-month cutoff below is computed from a single reading of the
            // date.
            DateTime TodayDate = DateTime.Today;
            // An empty traceFileName means this is the first write in the process, so the name is
            // built even when the date has not changed.
            if (dateRenewFile != DateTime.Today || traceFileName == string.Empty)
            {
                dateRenewFile = DateTime.Today;
                // trace file name now contains date
                string tracePath = AppDomain.CurrentDomain.BaseDirectory + "\\trace\\";
                // Has no effect when the folder already exists, so it is harmless on every date
                // change.
                Directory.CreateDirectory(tracePath);
                traceFileName = tracePath + "trace-" + dateRenewFile.ToString("yyyy-MM-dd") + ".log";
                // delete older than one month

                DateTime oneMonthAgoDate = TodayDate.AddMonths(-1);
                // The yyyy-MM-dd layout makes ordinal string order match date order, so comparing
                // names alone finds logs dated before the cutoff.
                string oneMonthAgoTraceFileName = "trace-" + oneMonthAgoDate.ToString("yyyy-MM-dd") + ".log";

                DirectoryInfo TheFolder = new DirectoryInfo(tracePath);

                // Each "?" matches exactly one character, so only files following the dated naming
                // pattern are considered.
                foreach (FileInfo NextFile in TheFolder.GetFiles("trace-????-??-??.log"))
                    if (NextFile.Name.CompareTo(oneMonthAgoTraceFileName) < 0)
                    {
                        // A failed delete is ignored so that pruning never stops the trace line
                        // from being written.
                        try
                        {
                            NextFile.Delete();
                        }
                        catch (System.Exception)
                        {

                        }
                    }
            }
        }

        static void makeDefaultIniFile(string file)
        {
            string contents = "\r\n[Granular-Restore]\r\ntrace=true\r\n";
            File.WriteAllText(file, contents);
        }


        static bool checkTrace()
        {
            if (checkNeedTrace)
            {
                // Cleared before the ini is read, so the file is consulted at most once per
                // process and later calls reuse the cached needTrace.
                checkNeedTrace = false;
                string iniFileName = AppDomain.CurrentDomain.BaseDirectory + "SharePointGranularRestore.ini";
                if (!File.Exists(iniFileName))
                {
                    makeDefaultIniFile(iniFileName);
                }
                IniFile ini = new IniFile(iniFileName);
                // IniFile is called with a section name and a key.
                string needTraceStr = ini.GetSetting("Granular-Restore", "trace");
                // A null result leads to the file being rewritten with defaults, but needTrace
                // stays false for this process because the check does not run again.
                if (needTraceStr == null)
                {
                    // key value pair not exits, recreate file
                    makeDefaultIniFile(iniFileName);
                }
                // Only the exact lowercase "true" enables tracing; "True" or "1" leaves it off.
                needTrace = "true".Equals(needTraceStr);
            }
            return needTrace;
        }

        static void AddText(string text)
        {
            // reset the existing file name when in a new day
            ResetFileName();
            // Each entry becomes "yyyy-MM-dd HH:mm:ss:  text" followed by CRLF.
            text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ":  " + text + "\r\n";
            File.AppendAllText(traceFileName, text);
        }

        /// <summary>
        /// The fixed-count string overloads join their arguments with no separator, so callers
        /// supply their own spacing.
        /// </summary>
        public static void Trace(string msg)
        {
            if (!checkTrace())
            {
                return;
            }
            AddText(msg);
        }

        public static void Trace(string msg1, string msg2)
        {
            if (!checkTrace())
            {
                return;
            }
            AddText(msg1 + msg2);
        }

        public static void Trace(string msg1, string msg2, string msg3)
        {
            if (!checkTrace())
            {
                return;
            }
            AddText(msg1 + msg2 + msg3);
        }

        public static void Trace(string msg1, string msg2, string msg3, string msg4)
        {
            if (!checkTrace())
            {
                return;
            }
            AddText(msg1 + msg2 + msg3 + msg4);
        }


        public static void Trace(string msg1, string msg2, string msg3, string msg4, string msg5)
        {
            if (!checkTrace())
            {
                return;
            }
            AddText(msg1 + msg2 + msg3 + msg4 + msg5);
        }

        public static void Trace(string msg1, string msg2, string msg3, string msg4, string msg5, string msg6)
        {
            if (!checkTrace())
            {
                return;
            }
            AddText(msg1 + msg2 + msg3 + msg4 + msg5 + msg6);
        }



        /// <summary>
        /// Writes values of any type side by side; an array's elements are joined with commas.
        /// </summary>
        public static void Trace(params object[] msgs)
        {
            if (!checkTrace())
            {
                return;
            }
            string text = string.Empty;
            foreach (object msg in msgs)
            {
                // Arrays are flattened, so Trace("ids=", new[] {1, 2}) writes "ids=1,2"; a null
                // argument becomes an empty string via Convert.ToString.
                text += msg is System.Array ? string.Join(",", System.Linq.Enumerable.Cast<object>((System.Array)msg)) : Convert.ToString(msg);
            }
            AddText(text);
        }

        public static void Trace(string msg, System.Exception ex)
        {
            if (!checkTrace())
            {
                return;
            }
            // The message and stack trace are separated by a bare "\n", unlike the CRLF that ends
            // each entry.
            AddText(msg + ": Exception: " + ex.Message + "\n" + ex.StackTrace);
        }
    }							
}
