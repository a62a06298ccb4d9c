/*
 * Represents one entry of the chat history as a bindable object. The role is stored as text; the
 * content, action and creation time come from the constructor; and many read-only properties turn
 * these into display values. Properties derived from Content or RunChat are refreshed by the
 * setters of those two, which raise change notices for the dependent names. ToChatMessage turns an
 * entry back into a plain chat message for sending.
 */
using AIService.Chat;
using ZenveRo.Function;
using GalaSoft.MvvmLight;
using System;
using System.Linq;
using System.Windows.Media;

namespace ZenveRo.Models
{
	class HistoryMessage : ObservableObject
	{
		public readonly string HintActionIncorrectTip;

		private string _Role;
		public string Role
		{
			get => _Role;
			set => Set(ref _Role, value); // User/Assistant
		}

		/// <summary>
		/// The Role text is the stored value, and this property converts through ChatMessageRole on
		/// every read and write.
		/// </summary>
		public ChatMessageRole RoleValue
		{
			get { return ChatMessageRole.FromString(Role); }
			set { Role = value.ToString(); }
		}

		private string _Content;
		public string Content
		{
			get => _Content;
			set
			{
				// Set returns true only for a real change, so the two visibilities that read
				// Content are re-evaluated only then.
				if (Set(ref _Content, value))
				{
					RaisePropertyChanged("MessageVisibility");
                    RaisePropertyChanged("OpenFeatureVisibility");
				}
			}
		}

		// 属性：判断消息是否为用户消息
		public bool IsUser => RoleValue == ChatMessageRole.User;

		// 属性：返回用户消息的可见性
		public System.Windows.Visibility UserVisibility => IsUser ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

		// 属性：判断消息是否为AI消息
		public bool IsAssistant => RoleValue == ChatMessageRole.Assistant;

		// 属性：返回AI消息的可见性
		public System.Windows.Visibility AssistantVisibility => IsAssistant ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

		/// <summary>
		/// Hides the assistant shadow while a reply is still running; the RunChat setter
		/// re-notifies this property.
		/// </summary>
		public System.Windows.Visibility AssistantShadowVisibility => IsAssistant && !RunChat ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

		public string AssistantTip => GlobalHelper.CurrentLang.GetXMLText("HintActionIncorrectTip");

		private string _Action;
		public string Action
		{
			get => _Action;
			set => Set(ref _Action, value);
		}

		private DateTime _CreationTime;
		public DateTime CreationTime
		{
			get => _CreationTime;
			set => Set(ref _CreationTime, value);
		}

		public System.Windows.Visibility MessageVisibility
		{
			get
			{
				if (string.IsNullOrEmpty(Content))
				{
					return System.Windows.Visibility.Collapsed;
				}
				else
				{
					return System.Windows.Visibility.Visible;
				}
			}
		}

		private bool _AnimationActive;
		public bool AnimationActive
		{
			get => _AnimationActive;
			set => Set(ref _AnimationActive, value);
		}

		private bool _RunChat;
		public bool RunChat
		{
			get => _RunChat;
			set
			{
				if (Set(ref _RunChat, value))
				{
					RaisePropertyChanged("FormattedCreationTime");
					RaisePropertyChanged("AssistantShadowVisibility");
				}
			}
		}

		/// <summary>
		/// Blank while RunChat is true; otherwise the creation time in the current culture's
		/// format.
		/// </summary>
		public string FormattedCreationTime
		{
			get
			{
				if (RunChat)
				{
					return string.Empty;
				}
				return CreationTime.ToString(System.Globalization.CultureInfo.CurrentCulture);
			}
		}

		public System.Windows.HorizontalAlignment BubbleAlignment
		{
			get
			{
				if (IsUser)
					return System.Windows.HorizontalAlignment.Right;
				else
					return System.Windows.HorizontalAlignment.Left;
			}
		}

		/// <summary>
		/// User bubbles take the theme accent, and every other role gets a new light-grey brush
		/// built on each read.
		/// </summary>
		public System.Windows.Media.Brush BubbleBackground
		{
			get
			{
				if (IsUser)
					return GlobalHelper.CurrentTheme.ThemeLightAccent;
				else
					return new SolidColorBrush(System.Windows.Media.Color.FromRgb(242, 242, 242));
			}
		}

		public System.Windows.Media.Brush MessageForeground => GlobalHelper.CurrentTheme.ThemeForeground;

		private string _CopyImageName = "ClipboardBlack";
		public string CopyImageName
		{
			get => _CopyImageName;
			set => Set(ref _CopyImageName, value);
		}

		/// <summary>
		/// The lookup key joins the feature name with a suffix, giving for example
		/// tbtnAIMailActionCopyToolTip.
		/// </summary>
		public string CopyToolTip => GlobalHelper.CurrentLang.GetXMLText(RibbonHelper.RibbonFeature.tbtnAIMailAction.ToString() + "CopyToolTip");

		public string RegenerationToolTip => GlobalHelper.CurrentLang.GetXMLText(RibbonHelper.RibbonFeature.tbtnAIMailAction.ToString() + "RegenerationToolTip");

		private System.Windows.Visibility _RegenerationVisibility = System.Windows.Visibility.Collapsed;
		public System.Windows.Visibility RegenerationVisibility
		{
			get => _RegenerationVisibility;
			set => Set(ref _RegenerationVisibility, value);
		}

		public string OpenFeature => GlobalHelper.CurrentLang.GetXMLText(RibbonHelper.RibbonFeature.tbtnAIChatAction.ToString() + "OpenFeature");

		public System.Windows.Visibility OpenFeatureVisibility => Content.Contains("https://www.zallarix.com") ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

		/// <summary>
		/// CreationTime is taken when the entry is built, not when it is shown or sent.
		/// </summary>
		public HistoryMessage(AIService.Chat.ChatMessageRole aRole, string aContent, string anAction = "")
		{
			RoleValue = aRole;
			Content = aContent;
			CreationTime = DateTime.Now;
			Action = anAction;
		}

		/// <summary>
		/// Only the role and content are carried over; the action, time and display state stay
		/// behind.
		/// </summary>
		public ChatMessage ToChatMessage()
		{
			return new ChatMessage(ChatMessageRole.FromString(Role), Content);
		}
	}
}
