/*
 * Sets up the view model for the chat-action pane. It names its feature after the chat ribbon
 * toggle, starts the pane hidden and docked on the right, and then runs the shared configuration
 * step.
 */
using GalaSoft.MvvmLight.Command;
using ZenveRo.Function;
using ZenveRo.Models;
using ZenveRo.TaskPane;
using Microsoft.Office.Interop.Outlook;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace ZenveRo.ViewModels
{
	class AIChatActionTaskPaneViewModel : BaseTaskPaneViewModel
	{
		public AIChatActionTaskPaneViewModel()
		{
			Feature = RibbonHelper.RibbonFeature.tbtnAIChatAction.ToString();
			DefaultTaskPaneVisible = false;
			DefaultTaskPaneDockPosition = (int)Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionRight;
			// Runs after the feature key and the defaults are assigned, so InitializeConfig sees
			// these values.
			InitializeConfig();
		}

		public override int GetExpandedTaskPaneWidth(Microsoft.Office.Core.CustomTaskPane aFeatureTaskPane)
		{
			return ((AIChatActionTaskPane)aFeatureTaskPane.ContentControl).GetExpandedTaskPaneWidth();
		}

		public override int GetExpandedTaskPaneHeight(Microsoft.Office.Core.CustomTaskPane aFeatureTaskPane)
		{
			return ((AIChatActionTaskPane)aFeatureTaskPane.ContentControl).GetExpandedTaskPaneHeight();
		}
	}
}
