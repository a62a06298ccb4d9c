/*
 * Contract for text-to-speech: a set-only SpeechUrlFormat, plus calls that return the spoken audio
 * as a stream or save it to a file path.
 */
using System.IO;
using System.Threading.Tasks;

namespace AIService.Audio
{
    public interface ITextToSpeechEndpoint
    {
        string SpeechUrlFormat { set; }
        Task SaveSpeechToFileAsync(string aInput, string aFilePath, string aVoice = null, double? aSpeed = null, string aResponseFormat = null, Models.Model aModel = null);
        Task<Stream> GetSpeechAsStreamAsync(string aInput, string aVoice = null, double? aSpeed = null, string aResponseFormat = null, Models.Model aModel = null);
    }
}
