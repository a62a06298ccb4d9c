/*
 * Hosts the WPF chat view inside a Windows Forms user control so it can serve as an Office custom
 * task pane. The constructor builds the view, places it in a docking ElementHost and wires the
 * mouse and size events. Every public method then forwards to the view, and theme loading also
 * recolours the host's own background. Release should be called before disposal so the size
 * handler is detached.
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
	[System.Runtime.InteropServices.Guid("6258ABC3-EFB3-42FE-A176-787404CD9399")]
	[System.Runtime.InteropServices.ProgId("JalbetorAI.Outlook.AIChatActionTaskPane")]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class AIChatActionTaskPane : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Same text as the ProgId attribute above, so this string can name the control when a pane
		/// is created by ProgId.
		/// </summary>
		public static readonly string AIChatActionTaskPaneCTPID = "JalbetorAI.Outlook.AIChatActionTaskPane";

		private AIChatActionView CurrentAIChatAction;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Integration.ElementHost Emh_Main;

		public AIChatActionTaskPane()
		{
			InitializeComponent();
			try
			{
				// Theme colours are WPF colours, so they are converted before being given to the
				// Windows Forms BackColor.
				BackColor = Function.GlobalHelper.CurrentTheme.ConvertWPFColorToDrawingColor(Function.GlobalHelper.CurrentTheme.ThemeBackground);
				CurrentAIChatAction = new AIChatActionView();
				Emh_Main.Child = CurrentAIChatAction;
				CurrentAIChatAction.MouseEnter += CurrentAIChatAction_MouseEnter;
				SizeChanged += AIChatActionTaskPane_SizeChanged;
			}
			catch
			{

			}
		}

		/// <summary>
		/// Gives the Windows Forms host focus once the pointer enters the WPF content.
		/// </summary>
		private void CurrentAIChatAction_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			Focus();
		}

		public void Release()
		{
			SizeChanged -= AIChatActionTaskPane_SizeChanged;
			CurrentAIChatAction.Release();
		}

		public void UpdateControlText()
		{
			CurrentAIChatAction.UpdateControlText();
		}

		public void SetNavigatorEnable(bool aEnable)
		{
			CurrentAIChatAction.SetNavigatorEnable(aEnable);
		}

		public void LoadCurrentTheme()
		{
			BackColor = Function.GlobalHelper.CurrentTheme.ConvertWPFColorToDrawingColor(Function.GlobalHelper.CurrentTheme.ThemeBackground);
			CurrentAIChatAction.LoadCurrentTheme();
		}

		public int GetExpandedTaskPaneWidth()
		{
			return CurrentAIChatAction.GetExpandedTaskPaneWidth();
		}

		public int GetExpandedTaskPaneHeight()
		{
			return CurrentAIChatAction.GetExpandedTaskPaneHeight();
		}

		private void AIChatActionTaskPane_SizeChanged(object sender, EventArgs e)
		{
			CurrentAIChatAction.FeatureTaskPaneSizeChanged(sender, e);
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
			// AIChatActionTaskPane
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.Emh_Main);
			this.Name = "AIChatActionTaskPane";
			this.Size = new System.Drawing.Size(643, 908);
			this.ResumeLayout(false);
		}
	}
}
