/*
 * Transcription contract: a set-only URL format and one call that uploads an audio stream and
 * returns text.
 */
using System.IO;
using System.Threading.Tasks;

namespace AIService.Audio
{
    public interface ITranscriptionEndpoint
    {
        string TranscriptionUrlFormat { set; }
        Task<string> GetAsFormatAsync(Stream aAudioStream, string aFileName, string aResponseFormat, string aLanguage = null, string aPrompt = null);
    }
}
