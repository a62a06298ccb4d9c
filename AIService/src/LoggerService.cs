/*
 * Static helpers that prefix request and response text with a label and route it to WriteLog.
 * WriteRequestLog reads the request content as a string and pairs it with the URL.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;


namespace AIService
{
    internal class LoggerService
    {
        public static string LogPath;
        public static readonly string LogFileName = "log.txt";

        public static void WriteLog(string aMessage)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(Path.Combine(LogPath, LogFileName), true))
                {
                    writer.WriteLine($"{DateTime.Now}: {aMessage}");
                }
            }
            catch
            {
            }
        }

        public static async Task WriteRequestLog(string aUrl, HttpContent aPostData)
        {
            // Requests without content, such as a GET, produce no log call.
            if (aPostData != null)
            {
                var body = await aPostData.ReadAsStringAsync();
                WriteLog("Url: " + aUrl + " | Request: " + body);
            }
        }

        public static void WriteResponseLog(string aResponse)
        {
            WriteLog("Response: " + aResponse);
        }
    }
}
