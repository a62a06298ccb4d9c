// Example: does Outlook's part for the add-in, with the in-memory Outlook of stubs/Office standing in for Outlook.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using ZenveRo;
using Form = System.Windows.Forms.Form;

namespace OutlookHost
{
    internal class RibbonControl : IRibbonControl
    {
        public RibbonControl(string aId, string aTag = "large") { Id = aId; Tag = aTag; }
        public string Id { get; }
        public string Tag { get; }
    }

    /// <summary>
    /// Invalidation requests only print a line to the console.
    /// </summary>
    internal class RibbonUI : IRibbonUI
    {
        public void Invalidate() => Console.WriteLine("ribbon: invalidate");
        public void InvalidateControl(string ControlID) => Console.WriteLine("ribbon: invalidate " + ControlID);
    }

    // Outlook's task-pane factory, keeping the panes it creates so that they can be shown in windows.
    internal class PaneFactory : ICTPFactory
    {
        public readonly List<CustomTaskPane> Panes = new List<CustomTaskPane>();

        /// <summary>
        /// Delegates creation to CTPFactory and records each pane, so Main can later find the
        /// visible ones and give them windows.
        /// </summary>
        public CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow)
        {
            var pane = new CTPFactory().CreateCTP(CTPAxID, CTPTitle, CTPParentWindow);
            Panes.Add(pane);
            return pane;
        }
    }

    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var outlook = new Application();
            var account = outlook.Session.Accounts.Add("me@example.org");
            var sent = account.DeliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderSentMail).Items;
            // Three sent mails dated i days back; for example, the second (i = 1) is "Team lunch",
            // sent and received a day ago, with "day 2" in its body.
            var mails = new[] { "Quarterly report", "Team lunch", "Contract draft" }.Select((subject, i) => new MailItem(outlook)
            {
                Subject = subject, To = "colleague@example.org", SenderName = "Me", SenderEmailAddress = "me@example.org",
                Body = $"Hello,\r\n\r\nabout the {subject.ToLower()}: see you on day {i + 1}.\r\n\r\nRegards", Sent = true,
                SentOn = DateTime.Now.AddDays(-i), ReceivedTime = DateTime.Now.AddDays(-i), SendUsingAccount = account,
            }).ToList();
            mails.ForEach(sent.Add);
            var explorer = outlook.Explorers.Add();

            var addin = new OutlookAddin();
            Array custom = new object[0];
            // Connects as at Outlook startup; the empty array fills the by-ref custom argument.
            addin.OnConnection(outlook, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref custom);
            Console.WriteLine(addin.GetCustomUI("Microsoft.Outlook.Explorer"));
            addin.onLoad(new RibbonUI());
            var factory = new PaneFactory();
            // The ribbon is loaded and the factory handed over before any button is pressed, so
            // any pane the add-in creates through the factory during the actions below is listed
            // in Panes.
            addin.CTPFactoryAvailable(factory);

            addin.ToggleButton_OnAction(new RibbonControl("tbtnAIMailAction"), true);
            addin.ToggleButton_OnAction(new RibbonControl("tbtnAIChatAction"), true);
            // A mail is selected after the toggles and before the upload button, so a selection
            // exists when that button's action runs.
            explorer.Select(mails[0]);
            addin.Button_OnAction(new RibbonControl("btnUploadMailI"));
            new MailItem(outlook) { Subject = "Follow-up", To = "colleague@example.org", Body = "Thanks for the report.", SendUsingAccount = account }.Send();

            // Outlook docks the visible panes beside its window; here each gets a window of its own.
            var windows = factory.Panes.Where(p => p.Visible).Select(p =>
            {
                // Width is at least 400 pixels whatever the pane reports, and the height is fixed
                // at 700.
                var form = new Form { Text = p.ContentControl.GetType().Name, Width = Math.Max(p.Width, 400), Height = 700 };
                form.Controls.Add((System.Windows.Forms.Control)p.ContentControl);
                ((System.Windows.Forms.Control)p.ContentControl).Dock = System.Windows.Forms.DockStyle.Fill;
                // Once no forms remain open the dispatcher shuts down, which ends Dispatcher.Run
                // below so that OnDisconnection runs.
                form.FormClosed += (s, e) => { if (System.Windows.Forms.Application.OpenForms.Count == 0) Dispatcher.CurrentDispatcher.InvokeShutdown(); };
                form.Show();
                return form;
            }).ToList();
            // Dispatcher.Run pumps window messages for the forms on this STA thread; with no
            // visible pane it is skipped and the add-in disconnects at once.
            if (windows.Count > 0)
            {
                Dispatcher.Run();
            }
            addin.OnDisconnection(Extensibility.ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }
    }
}
