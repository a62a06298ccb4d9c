/*
 * Stand-in for the local model engine's COM class Connect. Startup takes the conversation text;
 * the reply is that text echoed back, revealed a few characters per elapsed 10 ms, and once whole
 * it ends with the end marker (SOH) that AIActionFun.EndMarker polls for. Shutdown ends the run.
 */
using System;
using System.Diagnostics;

namespace AIService.Interface
{
    public class Connect : IConnect
    {
        private string Reply = string.Empty;
        private readonly Stopwatch Clock = new Stopwatch();

        public void Startup(string pMessage)
        {
            Reply = (pMessage ?? string.Empty).Trim();
            Clock.Restart();
        }

        public string GetOutAllStr()
        {
            int shown = (int)Math.Min(Reply.Length, Clock.ElapsedMilliseconds / 10 * 8);
            return shown < Reply.Length ? Reply.Substring(0, shown) : Reply + '\u0001';
        }

        public void Shutdown()
        {
            Clock.Reset();
            Reply = string.Empty;
        }
    }
}
