/*
 * Collects string utilities: joining and splitting with typed parsing, fixed-size chunking,
 * collapsing repeated delimiters, pulling a substring out from between two markers, trimming,
 * writing lines to a file, clipboard copy, an XML element rewrite and culture-based date
 * formatting. The methods are independent and share only the readonly separator constants. The
 * typed splits all go through one private generic Split that applies a parse delegate to each
 * piece. Most methods turn null or empty input into an empty string or list. The file, XML and
 * substring methods swallow exceptions and signal failure through their return value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;

namespace CytaNo.Function
{
    public class StringHelperBase
    {
        public readonly string Separator = @"\";
        public readonly string NewLine = "\n";
        public readonly string CarriageReturn = "\r";
        public readonly string NewLineBreak = "\r\n";
        public readonly string DoubleNewLineBreak = "\r\n\r\n";
        public readonly char CharNewLine = '\n';
        public readonly char CharCarriageReturn = '\r';
        public readonly string StringConnect = ", ";

        public string Join<T>(IEnumerable<T> aCollection, string aSeparator = "")
        {
            // A null collection gives an empty string; String.Join writes null items as empty text
            // between separators.
            if (aCollection != null)
            {
                return String.Join<T>(aSeparator, aCollection);
            }
            return string.Empty;
        }

        public string JoinCharacters(string aSource, string aSeparator = "") 
        {
            // Each character becomes one item, so "abc" with "-" gives "a-b-c"; a null source
            // reaches Join as a null collection and yields an empty string.
            return Join(aSource?.ToCharArray(), aSeparator);
        }

        public List<string> Split(string aSource, string aDelimiter = ",")
        {
            // A null or empty source returns an empty list, not a list holding one empty string;
            // empty pieces between adjacent delimiters are kept.
            if (!string.IsNullOrEmpty(aSource))
            {
                return aSource.Split(new[] { aDelimiter }, StringSplitOptions.None).ToList();
            }
            return new List<string>();
        }

        private List<T> Split<T>(string aSource, string aDelimiter = ",", Func<string, T> converter = null)
        {
            // A missing converter also yields an empty list. Otherwise every piece goes through
            // the converter, so one unparsable piece, such as the empty middle of "1,,2", throws
            // out of the call.
            if (string.IsNullOrEmpty(aSource) || converter == null)
            {
                return new List<T>();
            }

            return aSource.Split(new[] { aDelimiter }, StringSplitOptions.None)
                          .Select(item => converter(item))
                          .ToList();
        }

        public List<int> SplitToInt(string aSource, string aDelimiter = ",")
        {
            return Split<int>(aSource, aDelimiter, int.Parse);
        }

        public List<double> SplitToDouble(string aSource, string aDelimiter = ",")
        {
            // double.Parse follows the current culture, so in a comma-decimal locale the default
            // comma delimiter splits "1,5" into two numbers.
            return Split<double>(aSource, aDelimiter, double.Parse);
        }

        public List<string> SplitByCharacterAndNumber(string aSource)
        {
            if (!string.IsNullOrEmpty(aSource))
            {
                // Returns two entries: the source with all digits removed, then only the digits,
                // so "ab12c3" gives "abc" and "123".
                return new List<string>
                {
                    Regex.Replace(aSource, @"\d",  ""), 
                    Regex.Replace(aSource, @"[^\d]*",  ""),
                };
            }
            return new List<string>();
        }

        public List<string> SplitByCount(string aSource, int aCount = 1)
        {
            if (string.IsNullOrEmpty(aSource) || aCount <= 0)
            {
                return new List<string>();
            }
            // The range count is a ceiling division, so "abcdefg" with a count of 3 gives (7+2)/3
            // = 3 chunks: "abc", "def" and "g". Math.Min shortens only the last chunk.
            return Enumerable.Range(0, (aSource.Length + aCount - 1) / aCount)
                             .Select(i => aSource.Substring(i * aCount, Math.Min(aCount, aSource.Length - i * aCount)))
                             .ToList();
        }

        public List<string> SplitAndRemoveExtraDelimiter(string aSource, string aDelimiter = " ")
        {
            if (string.IsNullOrEmpty(aSource))
            {
                return new List<string>();
            }
            // Replacing pairs repeatedly collapses any run to one delimiter, so "a   b" becomes "a
            // b". A leading or trailing delimiter survives and still gives an empty first or last
            // entry.
            while (aSource.Contains(aDelimiter + aDelimiter))
            {
                aSource = aSource.Replace(aDelimiter + aDelimiter, aDelimiter);
            }
            return Split(aSource, aDelimiter);
        }

        public bool WriteListToFile(string aFilePath, List<string> aList, bool aCombine = true, string aCombinePath = "")
        {
            try
            {
                // Path.Combine lets a rooted aFilePath override aCombinePath.
                if (aCombine && !string.IsNullOrEmpty(aCombinePath))
                {
                    aFilePath = Path.Combine(aCombinePath, aFilePath);
                }

                File.WriteAllLines(aFilePath, aList);
                // The caller's list is cleared only after a successful write, so on failure it
                // keeps its contents and false is returned.
                aList.Clear();
                return true;
            }
            catch { }
            return false;
        }

        public string TrimInvisibleChars(string aSource) 
        {
            if (string.IsNullOrEmpty(aSource))
            {
                return aSource;
            }
            // Only spaces, CR and LF are stripped from both ends; tabs and other whitespace stay.
            var chars = new[] { ' ', CharCarriageReturn, CharNewLine };
            return aSource.Trim(chars);
        }

        public string GetIndexString(string aSource, string aFind1, string aFind2, int aIndex = 0)
        {
            string str = "";
            try
            {
                if (!string.IsNullOrEmpty(aSource) && aSource.IndexOf(aFind1, aIndex) >= 0)
                {
                    // Each replacement swaps one character for one character, so length equals
                    // aFind1.Length and startIndex lands just past the first marker found at or
                    // after aIndex.
                    int length = aFind1.Replace("\"", "-").Replace("\\", "-").Length;
                    int startIndex = aSource.IndexOf(aFind1, aIndex) + length;
                    int endIndex = aSource.IndexOf(aFind2, startIndex);
                    // An empty end marker means take everything to the end. A missing non-empty
                    // end marker leaves endIndex at -1, so Substring throws and "" is returned;
                    // for example, "id=42;" with markers "id=" and ";" gives "42".
                    if (aFind2 == "")
                    {
                        endIndex = aSource.Length;
                    }
                    str = aSource.Substring(startIndex, endIndex - startIndex);
                }
            }
            catch { }
            return str;
        }

        public void CopyText(string aText)
        {
            // WPF clipboard calls need an STA thread; ThreadHelper.STAThreadRunn can supply one
            // when calling from a worker thread.
            Clipboard.Clear();
            Clipboard.SetDataObject(aText);
        }

        public bool TransformXml(string inputFilePath, string outputFilePath)
        {
            try
            {
                var document = new XmlDocument();
                document.Load(inputFilePath);
                var languageNodes = document.SelectNodes("//language");
                foreach (XmlNode node in languageNodes)
                {
                    // The data children are copied into a list before the loop so that
                    // ReplaceChild does not detach nodes the loop is still walking. Each <data
                    // id="x">text</data> directly under a language element becomes <label id="x"
                    // value="text"/>.
                    var dataNodes = node.SelectNodes("data").Cast<XmlNode>().ToList();
                    foreach (XmlNode dataNode in dataNodes)
                    {
                        var labelNode = document.CreateElement("label");
                        var idAttribute = document.CreateAttribute("id");
                        // A data node without an id attribute throws here; the method then returns
                        // false and nothing is saved.
                        idAttribute.Value = dataNode.Attributes["id"].Value;
                        labelNode.Attributes.Append(idAttribute);
                        var valueAttribute = document.CreateAttribute("value");
                        valueAttribute.Value = dataNode.InnerText;
                        labelNode.Attributes.Append(valueAttribute);
                        node.ReplaceChild(labelNode, dataNode);
                    }
                }

                document.Save(outputFilePath);
                return true;
            }
            catch { }
            return false;
        }

        public string GetSpecialFolderDir(Environment.SpecialFolder aFolder = Environment.SpecialFolder.LocalApplicationData)
        {
            return Environment.GetFolderPath(aFolder);
        }



        public string GetFormattedDate(DateTime aTime)
        {
            string shortDatePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            // Each run of M or d is forced to exactly two letters so month and day are
            // zero-padded: "M/d/yyyy" becomes "MM/dd/yyyy", and a month-name pattern such as
            // "MMMM" also collapses to the number.
            shortDatePattern = Regex.Replace(Regex.Replace(shortDatePattern, "M+", "MM"), "d+", "dd");
            string dateString = aTime.ToString(shortDatePattern);
            return dateString;
        }

    }
}
