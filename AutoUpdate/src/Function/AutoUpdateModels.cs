using Newtonsoft.Json;
using System.Collections.Generic;

namespace AutoUpdate.Function
{
    public enum UpdateMethod
    {
        /// <summary>
        /// 全量包更新
        /// </summary>
        [JsonProperty("fullPackage")]
        FullPackage,

        /// <summary>
        /// 文件比对更新
        /// </summary>
        [JsonProperty("fileComparison")]
        FileComparison
    }

    /// <summary>
    /// 创建更新配置
    /// </summary>
    public class CreateUpdateConfiguration : BaseConfiguration
    {
        /// <summary>
        /// Gets or sets the value of LocalFullPackage.
        /// 本次更新所生成的全量包本地路径
        /// </summary>
        [JsonProperty("localFullPackage", Order = 9)]
        public string LocalFullPackage { get; set; }

        /// <summary>
        /// Gets or sets the value of LocalFiles.
        /// 本地文件，通常就是 Publish 目录
        /// </summary>
        [JsonProperty("localFiles", Order = 10)]
        public string LocalFiles { get; set; }

        /// <summary>
        /// Gets or sets the value of SftpConfiguration.
        /// 配置SFTP参数
        /// </summary>
        [JsonProperty("sftpConfiguration", Order = 11)]
        public SFTPConfiguration SftpConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the value of SkipSuffixList.
        /// 计算文件时要跳过的文件类型
        /// </summary>
        [JsonProperty("skipSuffixList", Order = 12)]
        public List<string> SkipSuffixList { get; set; }

        /// <summary>
        /// Gets or sets the value of SkipFolderList.
        /// 计算文件时要跳过的目录
        /// </summary>
        [JsonProperty("skipFolderList", Order = 13)]
        public List<string> SkipFolderList { get; set; }
    }

    /// <summary>
    /// 更新版本类
    /// </summary>
    public class UpdateConfiguration : BaseConfiguration
    {
        /// <summary>
        /// Gets or sets the value of Files.
        /// 文件列表，包含文件名和哈希，用于比对
        /// </summary>
        [JsonProperty("files", Order = 9)]
        public List<FileInformation> Files { get; set; }
    }

    public class BaseConfiguration
    {
        /// <summary>
        /// Gets or sets the value of AppName.
        /// 应用名称
        /// </summary>
        [JsonProperty("appName", Order = 1)]
        public string AppName { get; set; }

        /// <summary>
        /// Gets or sets the value of Version.
        /// 版本号
        /// </summary>
        [JsonProperty("version", Order = 2)]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the value of IsMandatory.
        /// 是否强制更新
        /// </summary>
        [JsonProperty("isMandatory", Order = 3)]
        public bool IsMandatory { get; set; }

        /// <summary>
        /// Gets or sets the value of DisableFreeFeatures.
        /// 禁用免费功能
        /// </summary>
        [JsonProperty("disableFreeFeatures", Order = 4)]
        public bool DisableFreeFeatures { get; set; }

        /// <summary>
        /// Gets or sets the value of UpdateMethod.
        /// 更新方式
        /// </summary>
        [JsonProperty("updateMethod", Order = 5)]
        public UpdateMethod UpdateMethod { get; set; }

        /// <summary>
        /// Gets or sets the value of UpdateNotesUrl.
        /// 更新说明URL
        /// </summary>
        [JsonProperty("updateNotesUrl", Order = 6)]
        public string UpdateNotesUrl { get; set; }

        /// <summary>
        /// Gets or sets the value of FullPackageUrl.
        /// 完整包URL
        /// </summary>
        [JsonProperty("fullPackageUrl", Order = 7)]
        public string FullPackageUrl { get; set; }

        /// <summary>
        /// Gets or sets the value of FilesUrl.
        /// 文件列表URL
        /// </summary>
        [JsonProperty("filesUrl", Order = 8)]
        public string FilesUrl { get; set; }
    }

    /// <summary>
    /// SFTP 配置类
    /// </summary>
    public class SFTPConfiguration
    {
        [JsonProperty("hostName")]
        public string HostName { get; set; }

        [JsonProperty("portNumber")]
        public int PortNumber { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("sshHostKeyFingerprint")]
        public string SshHostKeyFingerprint { get; set; }

        [JsonProperty("remoteDirectory")]
        public string RemoteDirectory { get; set; }
    }

    /// <summary>
    /// 文件信息
    /// </summary>
    public class FileInformation
    {
        /// <summary>
        /// Gets or sets the value of Name.
        /// 文件名
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of Hash.
        /// 哈希值
        /// </summary>
        [JsonProperty("hash")]
        public string Hash { get; set; }

        /// <summary>
        /// Gets or sets the value of Size.
        /// 文件大小
        /// </summary>
        [JsonProperty("size")]
        public long Size { get; set; }
    }
}
