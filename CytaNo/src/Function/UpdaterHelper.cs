/*
 * Runs the update check and the file download flows. Blocking work stays on background threads,
 * while every dialog and progress window goes to the UI thread through ThreadHelper.
 * CheckUpdateAsync gets a JSON status from OutlookUpdater and then takes one of three paths: it
 * reports an error, says the version is current, or asks for consent and runs the update. The
 * outcome of that run is folded into the result it returns. DownloadFileAsync streams a URL to
 * disk behind a progress window and checks that window's cancel flag after each chunk.
 */
using AutoUpdate;
using CytaNo.Views;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace CytaNo.Function
{
    public class UpdaterHelper
    {
        public readonly string UpdateAvailable;
        public readonly string UpdateLatest;
        public readonly string HintUpdateErrorView;
        public readonly string HintDownloadFileError;

        /// <summary>
        /// 异步检查更新主方法
        /// </summary>
        public static async Task<UpdateCheckResult> CheckUpdateAsync(string aUpdateApp, string aLangID, string aVersion, string aUpdateUrl, string aLocalFiles, int aOfficeType, int aOfficeVersion, string aOfficeHwnd)
        {
            OutlookUpdater lUpdater = new OutlookUpdater();

            // 在后台线程执行网络操作
            string lJsonStr = await Task.Run(() => lUpdater.CheckUpdate(aVersion, aUpdateUrl));
            // The updater returns JSON. ErrorCode is compared with the name string of
            // UpdateError.None, so any other text counts as a failure.
            UpdateCheckResult lCheckResult = JsonConvert.DeserializeObject<UpdateCheckResult>(lJsonStr);

            // 在UI线程处理结果
            if (lCheckResult.ErrorCode != UpdateError.None.ToString())
            {
                // The double await first waits for the dispatch to the UI thread, then for the
                // dialog task that the lambda returns.
                await await ThreadHelper.RunOnUIThreadAsync(async () =>
                {
                    await HandleUpdateError(lCheckResult.ErrorCode);
                });
            }
            else if (lCheckResult.UpdateNeeded)
            {
                // Consent uses the Yes/No confirmation with no parent window, so it appears as a
                // modal MessageDialogView.
                bool updateComfirmed = await ThreadHelper.RunOnUIThreadAsync(async () =>
                {
                    return await GlobalHelperBase.CurrentDialog.ShowAgreeMessage("UpdateAvailable", null, string.Empty);
                });
                // Declining leaves the check result untouched, so UpdateNeeded stays true for the
                // caller.
                if (updateComfirmed)
                {
                    // 运行后台更新任务
                    string lUpdateJsonStr = await Task.Run(() => lUpdater.RunUpdate(aUpdateApp, aLangID, aVersion, aUpdateUrl, aLocalFiles, aOfficeType, aOfficeVersion, aOfficeHwnd));

                    UpdateCheckResult lUpdateResult = JsonConvert.DeserializeObject<UpdateCheckResult>(lUpdateJsonStr);

                    if (lUpdateResult.ErrorCode != UpdateError.None.ToString())
                    {
                        await await ThreadHelper.RunOnUIThreadAsync(async () =>
                        {
                            await HandleUpdateError(lUpdateResult.ErrorCode);
                        });
                        // An update failure is copied into the check result, so the caller sees
                        // the run's error code instead of None.
                        lCheckResult.ErrorCode = lUpdateResult.ErrorCode;
                    }
                    else
                    {
                        // On success only UpdateNeeded is taken from the run's result; the other
                        // check fields are kept.
                        lCheckResult.UpdateNeeded = lUpdateResult.UpdateNeeded;
                    }
                }
            }
            else
            {
                await await ThreadHelper.RunOnUIThreadAsync(async () =>
                {
                    await GlobalHelperBase.CurrentDialog.ShowMessage("UpdateLatest");
                });
            }
            return lCheckResult;
        }

        /// <summary>
        /// 异步处理更新错误消息
        /// </summary>
        private static async Task HandleUpdateError(string aErrorCode)
        {
            // Looks up localized text keyed by the error code and shows the raw code when none
            // exists. For example, an untranslated code X is shown as the header text, a blank
            // line, then X.
            string lErrorMessage = GlobalHelperBase.CurrentLang.GetXMLText(aErrorCode);
            if (string.IsNullOrEmpty(lErrorMessage))
                lErrorMessage = aErrorCode;

            lErrorMessage = $"{GlobalHelperBase.CurrentLang.GetXMLText("HintUpdateErrorView")}{GlobalHelperBase.CurrentString.DoubleNewLineBreak}{lErrorMessage}";

            await GlobalHelperBase.CurrentDialog.ShowMessageText(lErrorMessage);
        }


        /// <summary>
        /// 异步下载文件，支持取消和进度跟踪
        /// </summary>
        public static async Task<bool> DownloadFileAsync(string aUrl, string aDestinationPath, Window aParent = null)
        {
            string errorMessage = string.Empty;
            ProgressView lProgressView = null;
            try
            {
                using (HttpClient lClient = new HttpClient())
                {
                    // A marquee progress window covers the wait for the response headers.
                    lProgressView = await ThreadHelper.RunOnUIThreadAsync(() => GlobalHelperBase.CurrentWindow.ShowProgress(new ViewModels.ProgressArgs
                    {
                        IsMarquee = true,
                        TipProgressPreparing = "ProgressPreparingConnect"
                    }, aParent));
                    // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                    // streamed below instead of being buffered in memory.
                    using (var response = await lClient.GetAsync(aUrl, HttpCompletionOption.ResponseHeadersRead))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // 检查取消标志
                            bool isCancellationRequest = await ThreadHelper.RunOnUIThreadAsync(() => GlobalHelperBase.CurrentWindow.UpdateProgress(lProgressView));
                            // UpdateProgress reports whether the user asked to cancel. Returning
                            // here still closes the window in finally.
                            if (isCancellationRequest == true)
                                return false;
                            await ThreadHelper.RunOnUIThreadAsync(()=> GlobalHelperBase.CurrentWindow.CloseProgressHandler(lProgressView));
                            // 获取文件总大小
                            var totalBytes = response.Content.Headers.ContentLength ?? 0;
                            // A missing Content-Length header becomes 0 and is treated like an
                            // empty file: the user sees an error message and the method returns
                            // false.
                            if (totalBytes == 0)
                            {
                                await GlobalHelperBase.CurrentDialog.ShowMessage("HintDownloadFileError");
                                return false;
                            }
                            // A second, determinate progress window replaces the marquee one and
                            // uses the byte total as its range.
                            lProgressView = await ThreadHelper.RunOnUIThreadAsync(() => GlobalHelperBase.CurrentWindow.ShowProgress(new ViewModels.ProgressArgs
                            {
                                DealCount = totalBytes,
                                RunCount = 1024,
                                TipProgressAction = "ProgressDownload"
                            }, aParent));
                            // 确保目标目录存在
                            Directory.CreateDirectory(Path.GetDirectoryName(aDestinationPath));

                            // FileMode.Create overwrites any existing file. A cancel or failure
                            // partway through leaves the partly written file in place.
                            using (var fs = new FileStream(aDestinationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                            using (var stream = await response.Content.ReadAsStreamAsync())
                            {
                                long totalRead = 0;
                                // Reads at most 4096 bytes per call. For example, a 10000-byte
                                // body may arrive as 4096, 4096 and 1808 bytes, though the stream
                                // may return smaller chunks.
                                var buffer = new byte[4096];
                                var isMoreToRead = true;

                                do
                                {
                                    var read = await stream.ReadAsync(buffer, 0, buffer.Length);
                                    // A zero-byte read marks the end of the stream and ends the
                                    // loop.
                                    if (read == 0)
                                    {
                                        isMoreToRead = false;
                                    }
                                    else
                                    {
                                        await fs.WriteAsync(buffer, 0, read);
                                        totalRead += read;

                                        // 更新进度并检查取消
                                        bool isCancellationRequestSub = await ThreadHelper.RunOnUIThreadAsync(() => GlobalHelperBase.CurrentWindow.UpdateProgress(lProgressView, totalRead));
                                        if (isCancellationRequestSub == true)
                                            return false;
                                    }
                                }
                                while (isMoreToRead);
                            }
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text is kept so that finally can show it after the progress window
                // closes.
                errorMessage = ex.Message;
                return false;
            }
            finally
            {
                // Runs on every exit path and closes whichever progress window lProgressView
                // refers to last.
                await ThreadHelper.RunOnUIThreadAsync(()=> GlobalHelperBase.CurrentWindow.CloseProgressHandler(lProgressView));
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    await GlobalHelperBase.CurrentDialog.ShowMessageText(errorMessage);
                }
            }
        }
    }

}
