// Stand-in for the Word interop: an inspector's document whose selection works on a plain text buffer (the mail body).
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace Microsoft.Office.Interop.Word
{
    public enum WdPasteDataType { wdPasteHTML = 10 }

    public class Document
    {
        private readonly StringBuilder text;

        internal Document(StringBuilder Text)
        {
            text = Text;
            Application = new Application(new Selection(Text));
        }

        public Application Application { get; }
        public Range Content => new Range(text);
    }

    public class Application
    {
        internal Application(Selection Selection) => this.Selection = Selection;

        public Selection Selection { get; }
    }

    public class Range
    {
        private readonly StringBuilder text;

        internal Range(StringBuilder Text) => text = Text;

        public string Text => text.ToString();
    }

    public class Selection
    {
        private readonly StringBuilder text;

        internal Selection(StringBuilder Text) => text = Text;

        public int Start { get; private set; }
        public int End { get; private set; }
        public string Text => text.ToString(Start, End - Start);

        public void SetRange(int Start, int End)
        {
            this.Start = Start;
            this.End = End;
        }

        // Replaces the selection and leaves the insertion point after the typed text.
        public void TypeText(string Text)
        {
            text.Remove(Start, End - Start).Insert(Start, Text);
            Start = End = Start + Text.Length;
        }

        /// <summary>
        /// Only HTML goes on the clipboard here, while Word also places plain and rich text.
        /// </summary>
        public void Copy() => Clipboard.SetData(DataFormats.Html, "<html><body>" + WebUtility.HtmlEncode(Text) + "</body></html>");

        // Pastes the clipboard's HTML as the plain text of its body.
        public void PasteSpecial(object IconIndex, object Link, object Placement, object DisplayAsIcon, object DataType, object IconFileName, object IconLabel)
        {
            var html = (string)Clipboard.GetData(DataFormats.Html);
            var body = Regex.Match(html, "<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(body.Success ? body.Groups[1].Value : html, "<br[^>]*>|</p>", Environment.NewLine, RegexOptions.IgnoreCase);
            TypeText(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")));
        }
    }
}
