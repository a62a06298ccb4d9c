/*
 * Holds one search hit, made of a prompt, its optional completion and a similarity score, and
 * builds the text shown for it.
 */
using GalaSoft.MvvmLight;

namespace ZenveRo.Models
{
	internal class SearchConversation : ObservableObject
	{
		public readonly string HintConversationDeleted;

		public string Prompt { get; set; }

		public string Completion { get; set; }

		public double Similarity { get; set; }

		public bool Deleted { get; set; }
		public bool DeleteVisibility => !Deleted;

		public string DisplayContent 
		{ 
			get
			{
				// With no completion only the prompt shows; otherwise the prompt, a line of 50
				// dashes and the completion are separated by blank lines.
				string content = string.IsNullOrEmpty(Completion) ? Prompt : Prompt + "\r\n\r\n" + new string('-', 50) + "\r\n\r\n" + Completion;
				content = (Deleted ? "[" + Function.GlobalHelper.CurrentLang.GetXMLText("HintConversationDeleted") + "] " : "") + content;
				return content;
			}
		}

		/// <summary>
		/// Plain properties do not notify, so call this after changing Deleted.
		/// </summary>
		public void RefreshDisplayContent()
		{
			RaisePropertyChanged("DisplayContent");
			RaisePropertyChanged("DeleteVisibility");
		}

		/// <summary>
		/// A similarity of 0.873 gives 87%.
		/// </summary>
		public string SimilarityPercentage => $"{Similarity * 100:0}%"; 
	}
}
