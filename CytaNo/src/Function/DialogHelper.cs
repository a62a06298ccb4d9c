/*
 * Shows localized message and confirmation dialogs in one of two forms: a MahApps in-window dialog
 * when a parent window is given, or a modal MessageDialogView otherwise. The ID-based methods
 * format a text resource with their arguments through CurrentLang. They then pass the result to
 * the text-based methods, which trim trailing colons from the title and pick the dialog form. The
 * confirmation methods reduce the pressed button to a bool.
 */
using AutoUpdate;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Threading.Tasks;
using System.Windows;
using Window = System.Windows.Window;
using Application = System.Windows.Application;
using CytaNo.Views;
using System.Security.Cryptography;

namespace CytaNo.Function
{
    public class DialogHelper
    {
        public async Task ShowMessage(string aTipID, Window aParentWindow = null, string aTitleText = "", bool aHasAnimate = false, params object[] args)
        {
            // The ID is replaced by its formatted localized text, and the call goes to the shared
            // CurrentDialog instance rather than to this one.
            aTipID = GlobalHelperBase.CurrentLang.FormatText(aTipID, args);
            await GlobalHelperBase.CurrentDialog.ShowMessageText(aTipID, aParentWindow, aTitleText, aHasAnimate);
        }

        public async Task ShowMessageText(string aTipText, Window aParentWindow = null, string aTitleText = "", bool aHasAnimate = false)
        {
            // Trailing ASCII and full-width colons are stripped, so a label such as "Name:"
            // becomes "Name" as a title.
            if (!string.IsNullOrEmpty(aTitleText))
                aTitleText = aTitleText.TrimEnd(':','：');

            if (aParentWindow != null)
            {
                MetroWindow lParentWindow = aParentWindow as MetroWindow;
                // Show and hide animation both follow aHasAnimate, and the single button uses the
                // localized OK text.
                MetroDialogSettings lDialogSettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = GlobalHelperBase.CurrentLang.BtnOK,
                    AnimateShow = aHasAnimate,
                    AnimateHide = aHasAnimate
                };
                // 使用MahApps.Metro对话框
                await DialogManager.ShowMessageAsync(
                    lParentWindow,
                    aTitleText,
                    aTipText,
                    MessageDialogStyle.Affirmative,
                    lDialogSettings
                );
            }
            else
            {
                // Without a parent window, an empty title falls back to a localized default.
                aTitleText = string.IsNullOrEmpty(aTitleText) ? GlobalHelperBase.CurrentLang.JalbetorAITitle : aTitleText;
                // 使用自定义可移动窗口显示消息框
                MessageDialogView dialog = new MessageDialogView(
                    aTipText,
                    aTitleText,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );

                // ShowDialog blocks until the window closes, so on this path the returned task is
                // already complete when the method finishes.
                dialog.ShowDialog();
            }
        }

        public Task<bool> ShowAgreeMessage(string aTipID, Window aParentWindow = null, string aTitleText = "", bool aHasAnimate = false, MessageBoxButton aShowButtons = MessageBoxButton.YesNo, params object[] args)
        {
            aTipID = GlobalHelperBase.CurrentLang.FormatText(aTipID, args);
            // Not async: the task from the text method is returned directly.
            return ShowAgreeMessageText(aTipID, aParentWindow, aTitleText, aHasAnimate, aShowButtons);
        }

        public async Task<bool> ShowAgreeMessageText(string aTipText, Window aParentWindow = null, string aTitleText = "", bool aHasAnimate = false, MessageBoxButton aShowButtons = MessageBoxButton.YesNo)
        {
            if (!string.IsNullOrEmpty(aTitleText))
                aTitleText = aTitleText.TrimEnd(':', '：');
            if (aParentWindow != null)
            {
                MetroWindow lParentWindow = aParentWindow as MetroWindow;
                // OKCancel maps the two buttons to OK and Cancel texts, while every other
                // MessageBoxButton value gets Yes and No. Focus starts on the affirmative button.
                MetroDialogSettings lDialogSettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = aShowButtons == MessageBoxButton.OKCancel ? GlobalHelperBase.CurrentLang.BtnOK : GlobalHelperBase.CurrentLang.BtnYes,
                    NegativeButtonText = aShowButtons == MessageBoxButton.OKCancel ? GlobalHelperBase.CurrentLang.BtnCancel : GlobalHelperBase.CurrentLang.BtnNo,
                    DefaultButtonFocus = MessageDialogResult.Affirmative,
                    AnimateShow = aHasAnimate,
                    AnimateHide = aHasAnimate
                };
                // 使用MahApps.Metro对话框
                var result = await DialogManager.ShowMessageAsync(
                    lParentWindow,
                    aTitleText,
                    aTipText,
                    MessageDialogStyle.AffirmativeAndNegative,
                    lDialogSettings
                );
                // Only the affirmative button counts as agreement; a negative or any other result
                // gives false.
                return result == MessageDialogResult.Affirmative;
            }
            else
            {
                aTitleText = string.IsNullOrEmpty(aTitleText) ? GlobalHelperBase.CurrentLang.JalbetorAITitle : aTitleText;
                // 使用自定义可移动窗口显示消息框
                MessageDialogView dialog = new MessageDialogView(
                        aTipText,
                        aTitleText,
                        aShowButtons,
                        MessageBoxImage.Question
                );

                dialog.ShowDialog();
                // True only for OK or Yes; any other Result value gives false.
                return dialog.Result == MessageBoxResult.OK || dialog.Result == MessageBoxResult.Yes;
            }

        }
    }
}
