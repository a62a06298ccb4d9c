/*
 * Holds a speech request whose properties serialize to JSON under fixed names and renders it as
 * SSML: a root speak element that carries the language and wraps a single voice element holding
 * the text.
 */
using Newtonsoft.Json;
using System.Xml.Linq;

namespace AIService.Audio
{
    public class AzureAITTSRequest
    {

        [JsonProperty("Language")]
        public string Language { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Text")]
        public string Text { get; set; }


        public AzureAITTSRequest(string aText, string aLanguage, string aName)
        {
            this.Text = aText;
            this.Language = aLanguage;
            // The stored Name always carries the language as a prefix, so "en-US" with "VoiceA"
            // becomes "en-US-VoiceA".
            this.Name = this.Language + "-" + aName;
        }


        public string ToSSML()
        {
            XNamespace synthesisNs = "http://www.w3.org/2001/10/synthesis";
            XNamespace msttsNs = "http://www.w3.org/2001/mstts";
            XNamespace emotionNs = "http://www.w3.org/2009/10/emotionml";
            XElement speak = new XElement(synthesisNs + "speak", new XAttribute(XNamespace.Xmlns + "mstts", msttsNs), new XAttribute(XNamespace.Xmlns + "emo", emotionNs), new XAttribute("version", "1.0"), new XAttribute(XNamespace.Xml + "lang", Language));
            XElement voiceElement = new XElement(synthesisNs + "voice", new XAttribute("name", Name));
            // XText escapes characters such as < and &, so the text stays plain content.
            voiceElement.Add(new XText(Text));
            speak.Add(voiceElement);
            XDocument ssml = new XDocument(speak);
            // XDocument.ToString returns indented XML without an XML declaration.
            return ssml.ToString();
        }
    }
}
