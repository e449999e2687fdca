/*
 * Writes one timestamped line to an on-form log box and appends the same line to a log file,
 * creating the file's folder when it is missing.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace quaterix
{
    public static class Logger
    {
        public static void Log(string message, TextBoxBase logBox, string logFilePath)
        {
            string line = $"{DateTime.Now}: {message}{Environment.NewLine}";
            logBox.AppendText(line);
            Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
            File.AppendAllText(logFilePath, line);
        }
    }
}
