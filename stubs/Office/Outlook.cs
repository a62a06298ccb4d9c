// Stand-in for the Outlook interop and a plain in-memory Outlook: accounts with mail folders, explorers, inspectors, their Reply command and their events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderSentMail = 5 }
    public enum OlObjectClass { olExplorer = 34, olInspector = 35 }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);
    public delegate void ExplorerEvents_10_ActivateEventHandler();
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void InspectorEvents_10_ActivateEventHandler();
    public delegate void InspectorEvents_10_CloseEventHandler();
    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public interface ApplicationEvents_11_Event { event ApplicationEvents_11_ItemSendEventHandler ItemSend; }
    public interface ExplorersEvents_Event { event ExplorersEvents_NewExplorerEventHandler NewExplorer; }
    public interface InspectorsEvents_Event { event InspectorsEvents_NewInspectorEventHandler NewInspector; }

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_ActivateEventHandler Activate;
        event ExplorerEvents_10_CloseEventHandler Close;
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_ActivateEventHandler Activate;
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public class Application : ApplicationEvents_11_Event
    {
        // Open explorers and inspectors, the active one last.
        private readonly List<object> windows = new List<object>();

        public Application()
        {
            Session = new NameSpace();
            Explorers = new Explorers(this);
            Inspectors = new Inspectors(this);
        }

        public NameSpace Session { get; }
        public Explorers Explorers { get; }
        public Inspectors Inspectors { get; }
        public object ActiveWindow() => windows.LastOrDefault();
        public Explorer ActiveExplorer() => windows.OfType<Explorer>().LastOrDefault();

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        internal bool RaiseItemSend(object Item)
        {
            bool cancel = false;
            ItemSend?.Invoke(Item, ref cancel);
            return !cancel;
        }

        internal bool IsOpen(object Window) => windows.Contains(Window);
        internal void Show(object Window) { windows.Remove(Window); windows.Add(Window); }
        internal void Hide(object Window) => windows.Remove(Window);
    }

    public class NameSpace
    {
        internal NameSpace() { }

        public Accounts Accounts { get; } = new Accounts();

        /// <summary>
        /// EntryIDStore is ignored here, unlike Outlook, which uses it to find the store. Only mail
        /// items in folders already reached through GetDefaultFolder are searched.
        /// </summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null) =>
            Accounts.List.SelectMany(a => a.DeliveryStore.Folders.Values).SelectMany(f => f.Items.List)
                .FirstOrDefault(i => (i as MailItem)?.EntryID == EntryIDItem) ?? throw new COMException("The item could not be found.");
    }

    public class Accounts : IEnumerable
    {
        internal readonly List<Account> List = new List<Account>();

        internal Accounts() { }

        public Account Add(string SmtpAddress)
        {
            var account = new Account(SmtpAddress);
            List.Add(account);
            return account;
        }

        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }

    public class Account
    {
        internal Account(string SmtpAddress) => this.SmtpAddress = SmtpAddress;

        public string SmtpAddress { get; }
        public Store DeliveryStore { get; } = new Store();
    }

    public class Store
    {
        internal readonly Dictionary<OlDefaultFolders, MAPIFolder> Folders = new Dictionary<OlDefaultFolders, MAPIFolder>();

        internal Store() { }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            if (!Folders.ContainsKey(FolderType))
                Folders[FolderType] = new MAPIFolder();
            return Folders[FolderType];
        }
    }

    public class MAPIFolder
    {
        internal MAPIFolder() { }

        public Items Items { get; } = new Items();
    }

    public class Items
    {
        internal readonly List<object> List = new List<object>();

        internal Items() { }

        public int Count => List.Count;
        public object this[object Index] => List[Convert.ToInt32(Index) - 1];
        public void Add(object Item) => List.Add(Item);

        // Property is "[Name]" of an item property, e.g. "[ReceivedTime]".
        public void Sort(string Property, object Descending)
        {
            Func<object, object> key = i => i.GetType().GetProperty(Property.Trim('[', ']'))?.GetValue(i);
            var sorted = (Descending is true ? List.OrderByDescending(key) : List.OrderBy(key)).ToList();
            List.Clear();
            List.AddRange(sorted);
        }
    }

    public class MailItem
    {
        internal readonly StringBuilder BodyText = new StringBuilder();
        private Inspector inspector;

        public MailItem(Application Application) => this.Application = Application;

        public Application Application { get; }
        public string EntryID { get; } = Guid.NewGuid().ToString("N").ToUpperInvariant();
        public string Subject { get; set; }
        public string To { get; set; }
        public string Body { get => BodyText.ToString(); set => BodyText.Clear().Append(value); }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public DateTime SentOn { get; set; }
        public DateTime ReceivedTime { get; set; }
        public bool Sent { get; set; }
        public Account SendUsingAccount { get; set; }
        /// <summary>
        /// Each read parses To into a new list that has no Add, so changes never reach the mail.
        /// Outlook's Recipients is instead a live collection whose Add and Remove update the item.
        /// </summary>
        public Recipients Recipients => new Recipients(To);
        public Inspector GetInspector => inspector ?? (inspector = new Inspector(Application, this));

        public MailItem Reply() => new MailItem(Application) { Subject = "RE: " + Subject, To = SenderName, SendUsingAccount = SendUsingAccount };

        public void Display() => Application.Inspectors.Add(this);

        // Raises ItemSend; unless cancelled, stamps the mail, files it in the account's sent-mail folder and closes its window.
        public void Send()
        {
            if (!Application.RaiseItemSend(this))
                return;
            // Here the mail goes straight into the sent-mail folder with no Outbox step. A missing
            // SendUsingAccount falls back to the first account added, not to Outlook's default
            // account.
            var account = SendUsingAccount ?? Application.Session.Accounts.List[0];
            Sent = true;
            SentOn = ReceivedTime = DateTime.Now;
            SenderEmailAddress = account.SmtpAddress;
            SenderName = SenderName ?? account.SmtpAddress;
            account.DeliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderSentMail).Items.Add(this);
            if (Application.IsOpen(inspector))
                inspector.Close();
        }
    }

    public class Recipients : IEnumerable
    {
        private readonly List<Recipient> list;

        internal Recipients(string To) =>
            list = (To ?? "").Split(';').Select(n => n.Trim()).Where(n => n.Length > 0).Select(n => new Recipient(n)).ToList();

        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    public class Recipient
    {
        internal Recipient(string Name) => this.Name = Name;

        public string Name { get; }
    }

    public class Selection
    {
        private readonly object[] items;

        internal Selection(object[] Items) => items = Items;

        public int Count => items.Length;
        public object this[object Index] => items[Convert.ToInt32(Index) - 1];
    }

    public class Explorers : ExplorersEvents_Event
    {
        private readonly Application application;

        internal Explorers(Application Application) => application = Application;

        // Opens a new explorer window: raises NewExplorer, then activates it.
        public Explorer Add()
        {
            var explorer = new Explorer(application);
            NewExplorer?.Invoke(explorer);
            explorer.Activate();
            return explorer;
        }

        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    public class Inspectors : InspectorsEvents_Event
    {
        private readonly Application application;

        internal Inspectors(Application Application) => application = Application;

        // Opens (or brings forward) the inspector of Item: raises NewInspector for a new window, then activates it.
        public Inspector Add(object Item)
        {
            var inspector = (Item as MailItem)?.GetInspector ?? new Inspector(application, Item);
            if (!application.IsOpen(inspector))
                NewInspector?.Invoke(inspector);
            inspector.Activate();
            return inspector;
        }

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    internal static class Commands
    {
        // Runs a window's built-in command; "Reply" opens the reply to Item in a new inspector, which becomes the active window.
        internal static void Execute(string idMso, object Item)
        {
            // Only Reply is handled here and every other idMso throws, while Outlook runs any
            // enabled built-in command.
            if (idMso != "Reply")
                throw new COMException("The command " + idMso + " is not available.");
            (Item as MailItem)?.Reply().Display();
        }
    }

    public class Explorer : ExplorerEvents_10_Event
    {
        private readonly Application application;
        private ExplorerEvents_10_ActivateEventHandler activate;
        private ExplorerEvents_10_CloseEventHandler close;

        internal Explorer(Application Application) => application = Application;

        // Read late-bound (dynamic) by the add-in, so an int as COM hands it over.
        public int Class => (int)OlObjectClass.olExplorer;
        public Selection Selection { get; private set; } = new Selection(new object[0]);
        public Core.CommandBars CommandBars => new Core.CommandBars(idMso => Commands.Execute(idMso, Selection.Count > 0 ? Selection[1] : null));

        // Replaces the selection and raises SelectionChange.
        public void Select(params object[] Items)
        {
            Selection = new Selection(Items);
            SelectionChange?.Invoke();
        }

        public void Activate() { application.Show(this); activate?.Invoke(); }
        public void Close() { application.Hide(this); close?.Invoke(); }

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        event ExplorerEvents_10_ActivateEventHandler ExplorerEvents_10_Event.Activate { add => activate += value; remove => activate -= value; }
        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close { add => close += value; remove => close -= value; }
    }

    public class Inspector : InspectorEvents_10_Event
    {
        private readonly Application application;
        private InspectorEvents_10_ActivateEventHandler activate;
        private InspectorEvents_10_CloseEventHandler close;

        internal Inspector(Application Application, object Item)
        {
            application = Application;
            CurrentItem = Item;
            WordEditor = new Word.Document((Item as MailItem)?.BodyText ?? new StringBuilder());
        }

        // Read late-bound (dynamic) by the add-in, so an int as COM hands it over.
        public int Class => (int)OlObjectClass.olInspector;
        public object CurrentItem { get; }
        // The editor works on the mail's body itself.
        public object WordEditor { get; }
        public Core.CommandBars CommandBars => new Core.CommandBars(idMso => Commands.Execute(idMso, CurrentItem));

        public void Activate() { application.Show(this); activate?.Invoke(); }
        public void Close() { application.Hide(this); close?.Invoke(); }

        event InspectorEvents_10_ActivateEventHandler InspectorEvents_10_Event.Activate { add => activate += value; remove => activate -= value; }
        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close { add => close += value; remove => close -= value; }
    }
}
