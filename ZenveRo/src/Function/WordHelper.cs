/*
 * Reads and changes the Word editor behind Outlook's active window. GetInspectorDoc picks the
 * document, either from the first selected mail in an explorer or from an open inspector, and the
 * selection and text methods build on it. HTML moves in and out through the Windows clipboard with
 * up to five tries, replacing whatever the clipboard held. Failures are swallowed and come back as
 * null, an empty string, false, eExplorer or the unchanged input.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Threading.Tasks;
using System.Windows;
using Word = Microsoft.Office.Interop.Word;

namespace ZenveRo.Function
{
    internal class WordHelper
    {
        /// <summary>
        /// Left without '&gt;' so it also matches a body tag that carries attributes.
        /// </summary>
        public readonly string StartBody = "<body";
        public readonly string EndBody = "</body>";

        public enum EWinType
        {
            eExplorer,
            eInspector
        }

        //获得当前活动的窗口类型
        public EWinType ActiveWindowType()
        {
            try
            {
                // Any other window class, or a failed COM call, falls back to eExplorer.
                dynamic lActiveWindow = GlobalHelper.CurrentOutlook.OutlookApplication.ActiveWindow();
                if (lActiveWindow.Class == (int)OlObjectClass.olExplorer)
                {
                    return EWinType.eExplorer;
                }
                if (lActiveWindow.Class == (int)OlObjectClass.olInspector)
                {
                    return EWinType.eInspector;
                }
            }
            catch
            {

            }
            return EWinType.eExplorer;
        }

        /// <summary>
        /// aEditState asks for an editable document: an explorer then gives null, and an inspector
        /// gives null unless its item is an unsent mail. With false, the explorer's first selected
        /// mail or the inspector's editor is returned.
        /// </summary>
        public Word.Document GetInspectorDoc(bool aEditState)
        {
            try
            {
                object oldActiveWindow = GlobalHelper.CurrentOutlook.OutlookApplication.ActiveWindow();
                Explorer oldExplorer = oldActiveWindow as Explorer;
                if (oldExplorer != null)
                {
                    if (aEditState)
                    {
                        //读取模式的邮件，认为是不可编辑
                        return null;
                    }
                    // Selection is 1-based; an item that is not a mail gives null, and an empty
                    // selection throws and ends as null.
                    MailItem lMailItem = oldExplorer.Selection[1] as MailItem;
                    if (lMailItem != null)
                    {
                        return lMailItem.GetInspector.WordEditor as Word.Document;
                    }
                    return null;
                }

                Inspector oldInspector = oldActiveWindow as Inspector;
                if (oldInspector != null)
                {
                    if (aEditState)
                    {
                        MailItem lMailItem = oldInspector.CurrentItem as MailItem;
                        //读取模式的邮件，认为是不可编辑
                        if (lMailItem == null || lMailItem.Sent)
                        {
                            return null;
                        }
                        return oldInspector.WordEditor as Word.Document;
                    }
                    return oldInspector.WordEditor as Word.Document;
                }
            }
            catch
            {

            }
            return null;
        }

        public Word.Selection GetSelection()
        {
            try
            {
                var lApplication = GetInspectorDoc(false)?.Application;

                return lApplication?.Selection;
            }
            catch
            {
            }
            return null;
        }

        public string GetSelectionText()
        {
            try
            {
                // Null when there is no selection; an empty string only when reading Text throws.
                return GetSelection()?.Text;
            }
            catch
            {
            }
            return String.Empty;
        }

        public string GetDocumentText()
        {
            try
            {
                var lDocument = GetInspectorDoc(false);
                if (lDocument != null)
                {
                    return lDocument.Content.Text;
                }
            }
            catch
            {
            }
            return String.Empty;
        }

        /// <summary>
        /// Copies the selection, waits 100 ms and reads the clipboard's HTML format, retrying up to
        /// five times 100 ms apart. If no HTML format is present, the cast gives null, which is
        /// returned at once without a retry.
        /// </summary>
        public async Task<string> GetSelectionHtmlText()
        {
            {
                var wordSelection = GetSelection();
                if (wordSelection == null)
                {
                    return String.Empty;
                }
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        Clipboard.Clear();
                        wordSelection.Copy();
                        await Task.Delay(100);
                        return Clipboard.GetData(DataFormats.Html) as string;
                    }
                    catch
                    {
                        await Task.Delay(100);
                    }
                }
                return string.Empty;
            }
        }

        public string GetHtmlBodyContent(string aHtmlText)
        {
            try
            {
                // An exception from GetIndexString gives an empty string rather than a partial
                // wrap.
                return StartBody + GlobalHelper.CurrentString.GetIndexString(aHtmlText, StartBody, EndBody, 0) + EndBody;
            }
            catch
            {
            }
            return String.Empty;
        }
        /// <summary>
        /// Replaces from the first "&lt;body" up to, but not including, the first "&lt;/body&gt;",
        /// so the new content must bring its own opening tag:
        /// "&lt;html&gt;&lt;body&gt;A&lt;/body&gt;&lt;/html&gt;" with "&lt;body&gt;B" gives
        /// "&lt;html&gt;&lt;body&gt;B&lt;/body&gt;&lt;/html&gt;". If either marker is missing, the
        /// input is returned unchanged.
        /// </summary>
        public string ReplaceHtmlBodyContent(string aHtmlText, string aNewContent)
        {
            try
            {
                var lStart = aHtmlText.IndexOf(StartBody);
                var lEnd = aHtmlText.IndexOf(EndBody);
                if (lStart != -1 && lEnd != -1)
                {
                    var lLeft = aHtmlText.Substring(0, lStart);
                    var lRight = aHtmlText.Substring(lEnd);
                    return lLeft + aNewContent + lRight;
                }
            }
            catch
            {
            }
            return aHtmlText;
        }

        /// <summary>
        /// Pastes the HTML from the clipboard and selects it, trying up to five times 100 ms apart;
        /// returns false if there is no selection or every try fails.
        /// </summary>
        public async Task<bool> SelectionInsertHtmlText(string aHtmlText)
        {
            var wordSelection = GetSelection();
            if (wordSelection == null)
            {
                return false;
            }
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    Clipboard.Clear();
                    Clipboard.SetData(DataFormats.Html, aHtmlText);
                    await Task.Delay(100);

                    var lStart = wordSelection.Start;
                    wordSelection.PasteSpecial(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Word.WdPasteDataType.wdPasteHTML, Type.Missing, Type.Missing);
                    // Start taken before and after the paste bounds the inserted content: with the
                    // cursor at 10 and 3 characters pasted, 10 to 13 is selected.
                    var lEnd = wordSelection.Start;
                    wordSelection.SetRange(lStart, lEnd);
                    return true;
                }
                catch
                {
                    await Task.Delay(100);
                }
            }
            return false;
        }

        public bool SelectionInsertText(string aText)
        {
            try
            {
                var wordSelection = GetSelection();
                if (wordSelection != null)
                {
                    var lStart = wordSelection.Start;
                    // Start taken before and after typing bounds the new text; typing "abc" at 10
                    // selects 10 to 13.
                    wordSelection.TypeText(aText);
                    var lEnd = wordSelection.Start;
                    wordSelection.SetRange(lStart, lEnd);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
