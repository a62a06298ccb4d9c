/*
 * Declares the calls a host makes into this component: startup with a host window handle, Ollama
 * checks, model lists, token counts, embeddings and chat.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace CytaNo
{
	/// <summary>
	/// The fixed Guid gives the interface a stable COM identity.
	/// </summary>
	[Guid("52AB0705-E7FF-46C0-B528-C2073FF0DD77")]
	public interface IBaseConnect
	{
		void Startup(int aOfficeType, int aVersion, IntPtr aOfficeHwnd, int appLangID);

		string[] GetOllamaChatModelList();

		bool CheckOllama(string aChatModelName, bool aCheckChat, bool aCheckEmbedding, bool aDownload, bool aShowSuccessHint);

		void CloseOllama();

		string GetModelList();

		int GetTokenCount(string aConversationJSON, string aMessage, string aModelName);

		float[] GetEmbedding(string aConversationJSON, string aMessage);

		string ActionChat(string aConversationJSON, string aCurrentMessage);

		/// <summary>
		/// Returns nothing, unlike ActionChat, so any output can only reach the caller through
		/// handler.
		/// </summary>
		void ActionChatStream(string aConversationJSON, string aCurrentMessage, IActionStreamHandler handler);
	}
}
