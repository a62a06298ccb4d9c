/*
 * Models a two-level tree for choosing mail to upload. Account nodes hold an Outlook Items
 * collection and child nodes that stand for single messages. A message node keeps only its index
 * and reads the MailItem from its parent's collection whenever its subject, recipients, body or
 * sent date are requested. Tick states propagate through the IsChecked setter, down from an
 * account to its messages and up from a message to its account, and a static flag stops the nested
 * updates from bouncing back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using Microsoft.Office.Interop.Outlook;

namespace ZenveRo.Models
{
	class UploadMailModel : ObservableObject
	{
		public UploadMailType Type { get; private set; }

		public bool IsAccountType => Type == UploadMailType.Account;

		public bool IsMailItemType => Type == UploadMailType.MailItem;

		/// <summary>
		/// Mail rows are indented 18 units against 3 for accounts, so messages sit under their
		/// account.
		/// </summary>
		public System.Windows.Thickness RowMargin => IsAccountType ? new System.Windows.Thickness(3, 0, 0, 0) : new System.Windows.Thickness(18, 0, 0, 0);

		public string SmtpAddress { get; set; }

		public string LeftContent
		{
			get
			{
				if (IsAccountType)
				{
					return SmtpAddress;
				}
				if (IsMailItemType)
				{
					return MailItemObject?.Subject;
				}
				return string.Empty;
			}
		}

		public string MailItemTo
		{
			get
			{
				if (IsMailItemType)
				{
					return MailItemObject?.To;
				}
				return string.Empty;
			}
		}

		public string MailItemBody
		{
			get
			{
				if (IsMailItemType)
				{
					return MailItemObject?.Body;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Null means some but not all of the children are ticked.
		/// </summary>
		private bool? _IsChecked = false;
		public bool? IsChecked
		{
			get { return _IsChecked; }
			set
			{
				if (Set(ref _IsChecked, value))
				{
					UpdateChildrenCheckedState();
					UpdateParentCheckedState();
				}
			}
		}

		/// <summary>
		/// Only children that are exactly true count; partly ticked or false ones do not.
		/// </summary>
		public int CheckedCount => Children.Count(c => c.IsChecked == true);

		public string CheckedCountTip => $"[{CheckedCount}]";

		public System.Windows.Visibility CheckedCountVisibility => IsAccountType && CheckedCount > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

		public string DisplayMailItemSentOn
		{
			get
			{
				if (IsMailItemType)
				{
					MailItem tmp = MailItemObject;
					if(tmp != null)
					{
						return Function.GlobalHelper.CurrentString.GetFormattedDate(tmp.SentOn);
					}
				}
				return string.Empty;
			}
		}

		public System.Windows.Visibility MailItemVisibility => IsMailItemType ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

		private bool _IsRowSelected = false;
		public bool IsRowSelected
		{
			get { return _IsRowSelected; }
			set { Set(ref _IsRowSelected, value); }
		}

		private bool _IsRowExpanded = true;
		public bool IsRowExpanded
		{
			get { return _IsRowExpanded; }
			set { Set(ref _IsRowExpanded, value); }
		}

		public UploadMailModel Parent { get; set; }

		public ObservableCollection<UploadMailModel> Children { get; set; }

		public Items ChildrenObjectList { get; set; }

		/// <summary>
		/// Any failure, such as a missing parent or an index outside the collection, yields null.
		/// The display properties turn that into null or empty text.
		/// </summary>
		public MailItem MailItemObject
		{
			get
			{
				try
				{
					if (IsMailItemType)
					{
						return Parent.ChildrenObjectList[ChildrenIndex] as MailItem;
					}
				}
				catch
				{

				}
				return null;
			}
		}

		public int ChildrenIndex { get; set; }

		public List<int> CheckedChildrenIndexList => Children.Where(child => child.IsChecked == true).Select(child => child.ChildrenIndex).ToList();

		/// <summary>
		/// Static, so it is shared by every node in every tree. While it is false, the IsChecked
		/// setter changes the value without propagating.
		/// </summary>
		public static bool AllowChecked = true;

		// Account
		public UploadMailModel(string aSmtpAddress, UploadMailType aType, Items aChildrenObjectList)
		{
			try
			{
				SmtpAddress = aSmtpAddress;
				Type = aType;
				Parent = null;
				ChildrenObjectList = aChildrenObjectList;
				Children = new ObservableCollection<UploadMailModel>();
			}
			catch
			{

			}
		}

		// Mail Item
		public UploadMailModel(UploadMailType aType, UploadMailModel aParent, int aChildrenIndex)
		{
			try
			{
				Type = aType;
				Parent = aParent;
				ChildrenIndex = aChildrenIndex;
				Children = new ObservableCollection<UploadMailModel>();
			}
			catch
			{

			}
		}

		/// <summary>
		/// Example: ticking an account with three messages sets each message to true while the flag
		/// is off, so none of them pushes back up. Null (partly ticked) leaves the messages as they are.
		/// </summary>
		private void UpdateChildrenCheckedState()
		{
			if (!AllowChecked)
			{
				return;
			}
			if (IsMailItemType)
			{
				return;
			}
			if (IsChecked == null)
			{
				return;
			}
			try
			{
				AllowChecked = false;
				foreach(UploadMailModel child in Children)
				{
					child.IsChecked = IsChecked;
				}
				RaisePropertyChanged("CheckedCountTip");
				RaisePropertyChanged("CheckedCountVisibility");
			}
			catch
			{

			}
			// Restored outside the try, so a failure during propagation still leaves the flag on.
			AllowChecked = true;
		}

		private void UpdateParentCheckedState()
		{
			if (!AllowChecked)
			{
				return;
			}
			if (IsAccountType)
			{
				return;
			}
			if (Parent == null)
			{
				return;
			}
			try
			{
				AllowChecked = false;
				// For an account with three messages, none ticked gives false, all three ticked
				// gives true, and two ticked gives null.
				int parentCheckedCount = Parent.CheckedCount;
				if(parentCheckedCount == 0)
				{
					Parent.IsChecked = false;
				}
				else if(parentCheckedCount == Parent.Children.Count)
				{
					Parent.IsChecked = true;
				}
				else
				{
					Parent.IsChecked = null;
				}
				Parent.RaisePropertyChanged("CheckedCountTip");
				Parent.RaisePropertyChanged("CheckedCountVisibility");
			}
			catch
			{

			}
			AllowChecked = true;
		}

		/// <summary>
		/// Works from this node's own children and assigns the result through IsChecked, so the
		/// setter's propagation runs.
		/// </summary>
		public void UpdateParentChecked()
		{
			int parentCheckedCount = CheckedCount;
			if (parentCheckedCount == 0)
			{
				IsChecked = false;
			}
			else if (parentCheckedCount == Children.Count)
			{
				IsChecked = true;
			}
			else
			{
				IsChecked = null;
			}
			RaisePropertyChanged("CheckedCountTip");
			RaisePropertyChanged("CheckedCountVisibility");
		}
	}
}
