/*
 * Wraps the WPF mail-action view in a Windows Forms user control for use as an Office custom task
 * pane, in the same way as the chat pane. After construction every public call is passed straight
 * to the view, including the Outlook mail item the user selects. Theme changes also repaint this
 * host's background. Release detaches the size handler and then calls the view's own Release.
 */
using ZenveRo.Function;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Runtime.InteropServices;
using ZenveRo.Controls;

namespace ZenveRo.TaskPane
{
	[System.Runtime.InteropServices.Guid("8DE0FDD7-0408-4677-91F2-2A5FFBF6C934")]
	[System.Runtime.InteropServices.ProgId("JalbetorAI.Outlook.AIMailActionTaskPane")]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class AIMailActionTaskPane : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Matches the ProgId attribute, keeping the pane id and the COM registration name
		/// identical.
		/// </summary>
		public static readonly string AIMailActionTaskPaneCTPID = "JalbetorAI.Outlook.AIMailActionTaskPane";

		private AIMailActionView CurrentAIMailAction;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Integration.ElementHost Emh_Main;

		public AIMailActionTaskPane()
		{
			InitializeComponent();
			// Any failure while building the view is swallowed, which leaves the pane without
			// content.
			try
			{
				BackColor = Function.GlobalHelper.CurrentTheme.ConvertWPFColorToDrawingColor(Function.GlobalHelper.CurrentTheme.ThemeBackground);
				CurrentAIMailAction = new AIMailActionView();
				Emh_Main.Child = CurrentAIMailAction;
				CurrentAIMailAction.MouseEnter += CurrentAIMailAction_MouseEnter;
				SizeChanged += AIMailActionTaskPane_SizeChanged;
			}
			catch
			{

			}
		}

		private void CurrentAIMailAction_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			Focus();
		}

		/// <summary>
		/// The handler is removed first so that no size change reaches the view after it has been
		/// released.
		/// </summary>
		public void Release()
		{
			SizeChanged -= AIMailActionTaskPane_SizeChanged;
			CurrentAIMailAction.Release();
		}

		public void UpdateControlText(bool aOnlyUpdateSetting)
		{
			CurrentAIMailAction.UpdateControlText(aOnlyUpdateSetting);
		}

		public void SetNavigatorEnable(bool aEnable)
		{
			CurrentAIMailAction.SetNavigatorEnable(aEnable);
		}

		public void LoadCurrentTheme()
		{
			BackColor = Function.GlobalHelper.CurrentTheme.ConvertWPFColorToDrawingColor(Function.GlobalHelper.CurrentTheme.ThemeBackground);
			CurrentAIMailAction.LoadCurrentTheme();
		}

		public int GetExpandedTaskPaneWidth()
		{
			return CurrentAIMailAction.GetExpandedTaskPaneWidth();
		}

		public int GetExpandedTaskPaneHeight()
		{
			return CurrentAIMailAction.GetExpandedTaskPaneHeight();
		}

		private void AIMailActionTaskPane_SizeChanged(object sender, EventArgs e)
		{
			CurrentAIMailAction.FeatureTaskPaneSizeChanged(sender, e);
		}

		/// <summary>
		/// Passes the newly selected mail item through unchanged, and the view decides what to do
		/// with it.
		/// </summary>
		public void ItemSelectionChange(Microsoft.Office.Interop.Outlook.MailItem aMailItem)
		{
			CurrentAIMailAction.ItemSelectionChange(aMailItem);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.Emh_Main = new System.Windows.Forms.Integration.ElementHost();
			this.SuspendLayout();
			// 
			// Emh_Main
			// 
			this.Emh_Main.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Emh_Main.Location = new System.Drawing.Point(0, 0);
			this.Emh_Main.Name = "Emh_Main";
			this.Emh_Main.Size = new System.Drawing.Size(643, 908);
			this.Emh_Main.TabIndex = 1;
			this.Emh_Main.Text = "elementHost1";
			this.Emh_Main.Child = null;
			// 
			// AIMailActionTaskPane
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.Emh_Main);
			this.Name = "AIMailActionTaskPane";
			this.Size = new System.Drawing.Size(643, 908);
			this.ResumeLayout(false);
		}
	}
}
