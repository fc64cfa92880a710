using System;
using System.IO;

namespace Fendetec.Util
{
    /// <summary>
    /// Writes errors and messages to App_Data\logs\error.log under the install folder. It never throws.
    /// </summary>
    public static class errorlogger
    {
        #region variables
        /// <summary>
        /// Serializes appends within this process, so lines from concurrent requests do not
        /// interleave.
        /// </summary>
        private static readonly object obj_lock = new object();
        #endregion variables

        #region methods
        public static void logerror(Exception ex)
        {
            logerror(ex, "");
        }

        public static void logerror(Exception ex, string str_message)
        {
            if (ex is System.Threading.ThreadAbortException)
            {
                return; //Response.Redirect and Response.End end the thread; that is no error
            }
            // A null message or a null exception is written as empty text.
            write("ERROR " + (str_message ?? "") + Environment.NewLine + (ex == null ? "" : ex.ToString()));
        }

        public static void logmessage(string str_message)
        {
            write("MESSAGE " + str_message);
        }

        private static void write(string str_text)
        {
            try
            {
                string str_folder = Path.Combine(Path.Combine(glbfunctions.karomienterprisedirectory(), "App_Data"), "logs");
                lock (obj_lock)
                {
                    // Does nothing when the folder already exists.
                    Directory.CreateDirectory(str_folder);
                    // The timestamp is server local time, to the second.
                    File.AppendAllText(Path.Combine(str_folder, "error.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + str_text + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                //logging must not break the caller
            }
        }
        #endregion methods
    }
}
