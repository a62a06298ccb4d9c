using AutoUpdate.Function;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace AutoUpdate
{
    [ComVisible(true)]
    [Guid("48221D26-7EED-46C1-B4F7-B2551351A80B")]
    public interface IUpdater
    {
        string RunUpdate(string aUpdateApp, string aLangID, string aVersion, string aUpdateUrl, string aLocalFiles, int aOfficeType, int aOfficeVersion, string aOfficeHwnd);

        string CheckUpdate(string aVersion, string aUpdateUrl);
    }

    /// <summary>
    /// 安装参数类，用于接收安装参数。
    /// </summary>
    public class UpdaterArgs
    {
        /// <summary>
        /// Gets or sets the value of LangID.
        /// </summary>
        [JsonProperty("langID")]
        public int LangID { get; set; }

        /// <summary>
        /// Gets or sets the value of Version.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the value of UpdateUrl.
        /// </summary>
        [JsonProperty("updateUrl")]
        public string UpdateUrl { get; set; }

        /// <summary>
        /// Gets or sets the value of LocalFiles
        /// </summary>
        [JsonProperty("localFiles")]
        public string LocalFiles { get; set; }

        /// <summary>
        /// Gets or sets the value of OfficeType
        /// </summary>
        [JsonProperty("officeType")]
        public int OfficeType { get; set; }

        /// <summary>
        /// Gets or sets the value of OfficeVersion
        /// </summary>
        [JsonProperty("officeVersion")]
        public int OfficeVersion { get; set; }

        /// <summary>
        /// Gets or sets the value of OfficeHwnd
        /// </summary>
        [JsonProperty("officeHwnd")]
        public IntPtr OfficeHwnd { get; set; }
    }

    /// <summary>
    /// 更新错误类型。
    /// </summary>
    public enum UpdateError
    {
        /// <summary>
        /// 无错误
        /// </summary>
        None,
        /// <summary>
        /// 获取更新配置失败
        /// </summary>
        UpdateConfigFailure,
        /// <summary>
        /// 版本号格式错误
        /// </summary>
        UpdateVersionFormat,
        /// <summary>
        /// 未找到更新程序
        /// </summary>
        UpdateAppNotFound
    }

    /// <summary>
    /// 更新检测结果类，用于接收 CheckUpdate() 检测的结果。
    /// </summary>
    public class UpdateCheckResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether UpdateNeeded
        /// </summary>
        [JsonProperty("updateNeeded")]
        public bool UpdateNeeded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsMandatory
        /// </summary>
        [JsonProperty("isMandatory")]
        public bool IsMandatory { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether DisableFreeFeatures
        /// </summary>
        [JsonProperty("disableFreeFeatures")]
        public bool DisableFreeFeatures { get; set; }

        /// <summary>
        /// Gets or sets the value of ErrorCode
        /// </summary>
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
    }

    public class BaseUpdater : IUpdater
    {
        /// <summary>
        /// 启动指定的更新程序
        /// </summary>
        /// <param name="aUpdateApp">更新程序文件路径</param>
        /// <param name="aLangID">语言ID，中文：2052，英文：1033</param>
        /// <param name="aVersion">用户当前应用程序的版本号</param>
        /// <param name="aUpdateUrl">更新服务器地址</param>
        /// <param name="aLocalFiles">
        /// *.update.json 和 *.full.zip 文件完整的本地路径，比如：D:\Update
        /// </param>
        /// <returns>
        /// 返回 {
        ///     updateNeeded: true or false
        /// }
        /// 需要更新返回 { updateNeeded: true }，否则 { updateNeeded: false }
        /// </returns>
        public string RunUpdate(
            string aUpdateApp,
            string aLangID,
            string aVersion,
            string aUpdateUrl,
            string aLocalFiles,
            int aOfficeType,
            int aOfficeVersion,
            string aOfficeHwnd)
        {
            return JsonConvert.SerializeObject(RunUpdateApp(aUpdateApp, aLangID, aVersion, aUpdateUrl, aLocalFiles, aOfficeType, aOfficeVersion, aOfficeHwnd));
        }

        /// <summary>
        /// 启动指定的更新程序
        /// </summary>
        /// <param name="aUpdateApp">更新程序文件路径</param>
        /// <param name="aLangID">语言ID，中文：2052，英文：1033</param>
        /// <param name="aVersion">用户当前应用程序的版本号</param>
        /// <param name="aUpdateUrl">更新服务器地址</param>
        /// <param name="aLocalFiles">
        /// *.update.json 和 *.full.zip 文件完整的本地路径，比如：D:\Update
        /// </param>
        /// <returns>
        /// 返回 {
        ///     updateNeeded: true or false
        /// }
        /// 需要更新返回 { updateNeeded: true }，否则 { updateNeeded: false }
        /// </returns>
        public UpdateCheckResult RunUpdateApp(
            string aUpdateApp,
            string aLangID,
            string aVersion,
            string aUpdateUrl,
            string aLocalFiles,
            int aOfficeType,
            int aOfficeVersion,
            string aOfficeHwnd)
        {
            var result = new UpdateCheckResult
            {
                UpdateNeeded = true,
                ErrorCode = UpdateError.None.ToString()
            };

            try
            {
                // 检查更新程序是否存在
                if (File.Exists(aUpdateApp))
                {
                    string arguments = $"\"{EscapeArgument(aLangID)}\" \"{EscapeArgument(aVersion)}\" \"{aOfficeType}\" \"{aOfficeVersion}\" \"{EscapeArgument(aOfficeHwnd)}\" \"{EscapeArgument(aUpdateUrl)}\" \"{EscapeArgument(aLocalFiles)}\"";

                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = aUpdateApp,
                        Arguments = arguments
                    };

                    using (Process process = Process.Start(startInfo))
                    {
                        process.WaitForExit();

                        if (process.ExitCode == 0)
                        {
                            result.UpdateNeeded = false;
                        }
                        else
                        {
                            result.UpdateNeeded = true;
                        }
                    }
                }
                else
                {
                    result.ErrorCode = UpdateError.UpdateAppNotFound.ToString();
                }
            }
            catch (Exception ex)
            {
                result.ErrorCode = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 转义放在双引号中的命令行参数
        /// </summary>
        private static string EscapeArgument(string aValue)
        {
            if (string.IsNullOrEmpty(aValue))
                return string.Empty;
            var escaped = Regex.Replace(aValue, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        public string CheckUpdate(string aVersion, string aUpdateUrl)
        {
            return JsonConvert.SerializeObject(CheckNeedUpdate(aVersion, aUpdateUrl).GetAwaiter().GetResult());
        }

        /// <summary>
        /// 执行更新检查。
        /// </summary>
        /// <param name="aVersion">用户当前应用程序的版本号</param>
        /// <param name="aUpdateUrl">更新服务器地址</param>
        /// <returns>是否需要更新</returns>
        public async Task<UpdateCheckResult> CheckNeedUpdate(
            string aVersion,
            string aUpdateUrl)
        {
            System.Net.ServicePointManager.SecurityProtocol =
                System.Net.SecurityProtocolType.Tls
                | System.Net.SecurityProtocolType.Tls11
                | System.Net.SecurityProtocolType.Tls12;

            var remoteVersion = await GetUpdateConfiguration(aUpdateUrl);
            if (remoteVersion == null)
            {
                return new UpdateCheckResult
                {
                    UpdateNeeded = false,
                    ErrorCode = UpdateError.UpdateConfigFailure.ToString()
                };
            }

            if (Version.TryParse(aVersion, out var currentVersion)
                && Version.TryParse(remoteVersion.Version, out var serverVersion))
            {
                return new UpdateCheckResult
                {
                    UpdateNeeded = currentVersion < serverVersion,
                    IsMandatory = remoteVersion.IsMandatory,
                    DisableFreeFeatures = remoteVersion.DisableFreeFeatures,
                    ErrorCode = UpdateError.None.ToString()
                };
            }

            return new UpdateCheckResult
            {
                UpdateNeeded = false,
                ErrorCode = UpdateError.UpdateVersionFormat.ToString()
            };
        }

        /// <summary>
        /// 获得远程的版本配置
        /// </summary>
        public async Task<UpdateConfiguration> GetUpdateConfiguration(string aUpdateUrl)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    aUpdateUrl = aUpdateUrl + "/" + BaseConfigurationAction.UpdateName;
                    var content = await httpClient.GetStringAsync(aUpdateUrl);
                    return JsonConvert.DeserializeObject<UpdateConfiguration>(content);
                }
            }
            catch { }
            return null;
        }
    }
    /// <summary>
    /// Jalbetor for Outlook 更新类
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("224C1E8C-7B5B-4DB0-9E24-B6332260074C")]
    [ProgId("Jalbetor.Outlook.Updater")]
    public class OutlookUpdater : BaseUpdater
    {
    }
}
