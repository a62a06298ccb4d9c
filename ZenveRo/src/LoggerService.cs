/*
 * Appends timestamped error messages to a log file in the current Outlook helper's app folder.
 */
using System;
using System.IO;
using ZenveRo.Function;

namespace ZenveRo
{
    class LoggerService
    {
        public static readonly string ErrorLogFileName = "error_log.txt";

        public static void LogError(string aErrorMessage)
        {
            try
            {
                // The writer opens in append mode, so earlier entries stay; any exception while
                // writing is swallowed, so logging never throws to its caller.
                using (StreamWriter writer = new StreamWriter(Path.Combine(GlobalHelper.CurrentOutlook.AppPath, ErrorLogFileName), true))
                {
                    writer.WriteLine($"{DateTime.Now}: {aErrorMessage}");
                }
            }
            catch
            {
            }
        }
    }
}
