/*
 * Appends timestamped error lines to one text file per name under a folder.
 */
using System;
using System.Globalization;
using System.IO;

namespace LoggingErrorMessage
{
    public class LoggingErrorMessage
    {
        /// <summary>
        /// Desc: Append a dated line to folder/(name without extension).txt
        /// </summary>
        public static void WriteErrorLog(string folder, string name, string function, string text)
        {
            // Does nothing when the folder already exists, and otherwise creates it so that the
            // first append has a place to write.
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + ".txt"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + function + " : " + text + Environment.NewLine);
        }
    }
}
