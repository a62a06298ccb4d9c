/*
 * Backs the knowledge upload dialog, which lists mails grouped by account as UploadMailModel
 * parents with children. FilterEmailFromSentOn uses the Outlook Items stored for each account's
 * SMTP address to check children sent on or after a start date, with a cancellable progress
 * display. A preview string drives its own visibility property. The registry support only builds a
 * path, and SaveConfig stores nothing.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ZenveRo.Function;
using ZenveRo.Models;
using ZenveRo.Views;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using CytaNo.ViewModels;
using Microsoft.Office.Interop;
using System.Windows.Controls;

namespace ZenveRo.ViewModels
{
    /// <summary>
    /// 上传集合数据
    /// </summary>
    internal class KnowledgeUploadViewModel : AppViewModel, IRegistryBase
    {
        /// <summary>
        /// Keyed by SMTP address; each child's ChildrenIndex selects an entry in its account's
        /// Items, and an account missing from the dictionary throws inside the outer try, ending
        /// the whole filter.
        /// </summary>
        public Dictionary<string, Microsoft.Office.Interop.Outlook.Items> AccountMailItemList;
        #region 绑定属性
        private ObservableCollection<UploadMailModel> _UploadMailList;
        public ObservableCollection<UploadMailModel> UploadMailList
        {
            get
            {
                return _UploadMailList;
            }
            set
            {
                Set(ref _UploadMailList, value);
            }
        }

        private string _PreviewText;
        public string PreviewText
        {
            get
            {
                return _PreviewText;
            }
            set
            {
                // Set returns true only when the value actually changed, so the derived
                // PreviewVisibility is re-announced only then.
                if (Set(ref _PreviewText, value))
                {
                    RaisePropertyChanged("PreviewVisibility");
                }
            }
        }
        public Visibility PreviewVisibility
        {
            get
            {
                // Both null and "" collapse the preview, while any non-empty text such as "a"
                // shows it.
                if (!string.IsNullOrEmpty(PreviewText))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        #endregion

        #region Model View
        public KnowledgeUploadViewModel() : base()
        {
            try
            {
                // Feature is assigned first because SetRegConfigPath builds RegConfigPath from it.
                Feature = RibbonHelper.RibbonFeature.BtnKnowledgeUpload.ToString();
                InitializeConfig();
            }
            catch
            {
            }
        }
        #endregion

        #region IRegistryBase 属性与方法
        /// <summary>
        /// 注册表路径
        /// </summary>
        public string RegConfigPath
        {
            get;
            set;
        }
        /// <summary>
        /// 设置注册表路径
        /// </summary>
        public void SetRegConfigPath()
        {
            if (GlobalHelper.CurrentRegistry != null)
            {
                RegConfigPath = $"{GlobalHelper.CurrentRegistry.RegistryWindowPath}{Feature}";
            }
        }
        /// <summary>
        /// 初始化配置文件
        /// </summary>
        public void InitializeConfig()
        {
            try
            {
                SetRegConfigPath();
            }
            catch { }
        }
        /// <summary>
        /// 保存配置
        /// </summary>
        public void SaveConfig()
        {

        }
        #endregion

        #region 过滤数据
        /// <summary>
        /// async void, so callers cannot await completion; the start date is inclusive, and every
        /// exception is caught here.
        /// </summary>
        public async void FilterEmailFromSentOn(DateTime aStartDate)
        {
            try
            {
                // Holds the collection reference so that replacing UploadMailList during the
                // awaits does not change what is being iterated.
                var lUploadMailList = UploadMailList;

                await OnShowProgressAsync(new ProgressArgs() { IsMarquee = true, TipProgressAction = "ProgressSelectMail" });
                // Fixed one-second pause after the marquee progress appears, before scanning
                // begins.
                await Task.Delay(1000);

                foreach (var uploadAccount in lUploadMailList)
                {
                    uploadAccount.IsChecked = false;

                    var itemList = this.AccountMailItemList[uploadAccount.SmtpAddress];
                    // The static AllowChecked flag is turned off while children are checked and
                    // turned back on after each finished account and again at the end.
                    UploadMailModel.AllowChecked = false;
                    var lCancelled = false;
                    foreach (var uploadMailItem in uploadAccount.Children)
                    {
                        // A failure on one item skips only that item.
                        try {
                            // A true result is treated as cancellation, which stops both loops;
                            // the cancelled account skips UpdateParentChecked.
                            if (await OnUpdateProgressAsync())
                            {
                                lCancelled = true;
                                break;
                            }

                            // Late-bound access reads SentOn from whatever item the Items indexer
                            // returns for ChildrenIndex.
                            dynamic mailItem = itemList[uploadMailItem.ChildrenIndex];
                            var itemDate = mailItem.SentOn;
                            // Items dated before year 2000 are neither checked nor end the scan;
                            // they are passed over.
                            if (itemDate.Year >= 2000)
                            {
                                if (itemDate >= aStartDate)
                                {
                                    uploadMailItem.IsChecked = true;
                                }
                                else
                                {
                                    // The first dated item older than the start date ends this
                                    // account's scan, so the result matches a plain date filter
                                    // only when children are ordered newest first.
                                    break;
                                }
                            }
                        } catch { }
                    }
                    if (lCancelled)
                    {
                        break;
                    }
                    uploadAccount.UpdateParentChecked();
                    UploadMailModel.AllowChecked = true;
                }
            }
            catch { }
            // Runs after a normal finish, cancellation or exception, always closing the progress
            // and re-enabling AllowChecked.
            await OnCloseProgress(false);
            UploadMailModel.AllowChecked = true;
        }
        #endregion
    }
    /// <summary>
    /// Pairs a folder name with its Outlook Items, and both are set only through the constructor.
    /// </summary>
    internal class MailItemWithFolder
    {
        public string FolderName { get; private set; }
        public Microsoft.Office.Interop.Outlook.Items ItemList { get; private set; }

        public MailItemWithFolder(string aFolderName, Microsoft.Office.Interop.Outlook.Items aItemList)
        {
            FolderName = aFolderName;
            ItemList = aItemList;
        }
    }
}
