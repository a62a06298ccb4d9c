/*
 * Builds the update manifest that the updater downloads as update.json. GenerateFilesHashJson
 * walks the publish folder and filters files by skip lists. For each remaining file it takes a
 * SHA-256 hash and a size measured on a temporary zip made by Compression.CompressFile, then
 * writes the manifest into that same folder. DecompressFile is the extracting counterpart and
 * rejects entries that would land outside the target folder.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;

namespace AutoUpdate.Function
{
    /// <summary>
    /// 更新动作定义类，工具类
    /// </summary>
    public class BaseConfigurationAction
    {
        /// <summary>
        /// Gets or sets the value of UpdateName.
        /// 更新配置文件名称
        /// </summary>
        public static readonly string UpdateName = "update.json";

        /// <summary>
        /// Gets or sets the value of ConfigName.
        /// 配置文件名称
        /// </summary>
        public static readonly string ConfigName = "config.json";
    }

    /// <summary>
    /// Static helpers only; they hold no state, so calls can come in any order.
    /// </summary>
    public class FileHashGenerator
    {
        /// <summary>
        /// 计算文件的 SHA256 哈希值。
        /// </summary>
        /// <param name="aFilePath">文件路径。</param>
        /// <returns>文件的 SHA256 哈希值。</returns>
        public static string CalculateSHA256(string aFilePath)
        {
            using (var sha256 = SHA256.Create())
            using (var stream = File.OpenRead(aFilePath))
            {
                var hashBytes = sha256.ComputeHash(stream);
                // Gives 64 lower-case hex characters with no dashes, so manifest hashes can be
                // compared as plain strings.
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// 生成文件的哈希值 JSON 文件。
        /// </summary>
        public static void GenerateFilesHashJson(CreateUpdateConfiguration aConfiguration)
        {
            int count = 0;
            try
            {
                Console.WriteLine("开始生成哈希文件列表...\n");

                List<FileInformation> files = new List<FileInformation>();
                // With FullPackage, or with no LocalFiles, the file list stays empty but the
                // manifest is still written.
                if (aConfiguration.UpdateMethod == UpdateMethod.FileComparison && !string.IsNullOrEmpty(aConfiguration.LocalFiles))
                {
                    // 查找所有文件
                    string[] allFiles = Directory.GetFiles(aConfiguration.LocalFiles, "*", SearchOption.AllDirectories);
                    foreach (var file in allFiles)
                    {
                        // Example: root "D:\Publish" and file "D:\Publish\bin\a.dll" give
                        // "bin\a.dll", the name stored in the manifest.
                        var fileName = GetRelativePath(aConfiguration.LocalFiles, file);
                        // 判断要跳过的文件
                        if (string.Equals(fileName, BaseConfigurationAction.UpdateName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Only the manifest at the folder root matches, so an earlier output
                            // is not hashed into the new list.
                            continue;
                        }
                        // 判断要跳过的目录
                        if (aConfiguration.SkipFolderList?.Any(folder => fileName.Contains(folder)) == true)
                        {
                            // Plain substring test on the relative path, so a folder name also
                            // matches any file path that merely contains that text.
                            continue;
                        }

                        // 判断要跳过的文件
                        if (aConfiguration.SkipSuffixList?.Contains(Path.GetExtension(file)) == true)
                        {
                            // GetExtension keeps the leading dot, and List.Contains is
                            // case-sensitive, so entries must look like ".pdb" with matching case.
                            continue;
                        }

                        Console.WriteLine($"正在生成 {fileName} 的哈希值...");
                        var hash = CalculateSHA256(file);
                        var compressFilePath = Compression.CompressFile(file, Path.GetTempPath());
                        var fileInfo = new FileInfo(compressFilePath);
                        // Size is the compressed length in KB, rounded to even on ties. For
                        // example, 1536 bytes gives 1.5, which becomes 2, and 2560 bytes gives
                        // 2.5, which also becomes 2.
                        long sizeInKB = (long)Math.Round(fileInfo.Length / 1024.0);

                        files.Add(new FileInformation { Name = fileName, Hash = hash, Size = sizeInKB });
                        count++;

                        // Each temp zip is removed before the next file is handled, so files
                        // sharing a name in different folders do not clash in the temp path.
                        File.Delete(compressFilePath); // 删除临时压缩文件
                    }
                }
                var jsonOutput = JsonConvert.SerializeObject(
                    new UpdateConfiguration
                    {
                        AppName = aConfiguration.AppName,
                        Version = aConfiguration.Version,
                        IsMandatory = aConfiguration.IsMandatory,
                        DisableFreeFeatures = aConfiguration.DisableFreeFeatures,
                        UpdateMethod = aConfiguration.UpdateMethod,
                        UpdateNotesUrl = aConfiguration.UpdateNotesUrl,
                        FullPackageUrl = aConfiguration.FullPackageUrl,
                        FilesUrl = aConfiguration.FilesUrl,
                        Files = files,
                    },
                    Formatting.Indented);
                // A null LocalFiles makes Path.Combine throw here; the catch below logs it and
                // rethrows.
                string outputPath = Path.Combine(aConfiguration.LocalFiles, BaseConfigurationAction.UpdateName);
                File.WriteAllText(outputPath, jsonOutput);
                Console.WriteLine($"\n一共生成 {count} 个哈希文件列表。\n已保存到 {outputPath} 中。\n");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"\n生成哈希文件列表失败：{ex.Message}\n");
                // Rethrowing keeps the original stack, so callers see the failure after the
                // console message.
                throw;
            }
        }

        public static string GetRelativePath(string aDirectoryPath, string aSubFullPath)
        {
            // Without the trailing backslash, Uri treats the last segment as a file. The relative
            // path would then start with the folder's own name, such as "Publish\bin\a.dll".
            if (!aDirectoryPath.EndsWith("\\"))
                aDirectoryPath += "\\";
            Uri directoryUri = new Uri(aDirectoryPath);
            Uri subPathUri = new Uri(aSubFullPath);
            Uri relativeUri = directoryUri.MakeRelativeUri(subPathUri);
            // Uri output uses "/" and percent escapes such as "%20"; both are turned back into
            // Windows form.
            return Uri.UnescapeDataString(relativeUri.ToString()).Replace("/", "\\");
        }
    }

    public class Compression
    {
        /// <summary>
        /// 压缩文件
        /// </summary>
        /// <param name="aSourceFilePath">源文件</param>
        /// <param name="aDestinationDirectory">目标目录</param>
        /// <returns>压缩文件路径</returns>
        public static string CompressFile(string aSourceFilePath, string aDestinationDirectory)
        {
            Directory.CreateDirectory(aDestinationDirectory);

            string compressedFileName = Path.GetFileName(aSourceFilePath);
            // The zip takes the source's bare file name plus ".zip", so the same name always maps
            // to the same temp path.
            string compressedFilePath = Path.Combine(aDestinationDirectory, compressedFileName + ".zip");
            if (File.Exists(compressedFilePath))
            {
                // ZipArchiveMode.Create throws when the file already exists, so a leftover zip has
                // to be removed first.
                File.Delete(compressedFilePath);
            }

            using (var compressedFile = System.IO.Compression.ZipFile.Open(compressedFilePath, System.IO.Compression.ZipArchiveMode.Create))
            {
                // 使用相对路径来确保结构，将文件添加到压缩包
                compressedFile.CreateEntryFromFile(aSourceFilePath, compressedFileName);
            }

            return compressedFilePath;
        }

        /// <summary>
        /// 解压
        /// </summary>
        /// <param name="aCompressedFilePath">压缩文件路径</param>
        /// <param name="aDestinationDirectory">目标路径</param>
        public static void DecompressFile(string aCompressedFilePath, string aDestinationDirectory)
        {
            Directory.CreateDirectory(aDestinationDirectory);
            string destinationRoot = Path.GetFullPath(aDestinationDirectory);
            // The trailing separator stops "D:\Out" from prefix-matching paths such as
            // "D:\Outside\x".
            if (!destinationRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                destinationRoot += Path.DirectorySeparatorChar;
            }
            // 使用 ZipArchive 读取 ZIP 文件
            using (var archive = System.IO.Compression.ZipFile.OpenRead(aCompressedFilePath))
            {
                foreach (var entry in archive.Entries)
                {
                    // 构建文件在目标目录中的完整路径
                    string destinationPath = Path.GetFullPath(Path.Combine(aDestinationDirectory, entry.FullName));
                    // GetFullPath resolves ".." segments first, so an entry like "..\x.dll" fails
                    // this check and aborts the whole extraction.
                    if (!destinationPath.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("压缩包条目位于目标目录之外: " + entry.FullName);
                    }

                    // 如果目标文件已经存在，删除它
                    if (File.Exists(destinationPath))
                    {
                        // ExtractToFile without the overwrite flag throws when the target exists,
                        // so existing files are deleted to allow replacement.
                        File.Delete(destinationPath);
                    }

                    // 确保目标目录存在
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));

                    // 将文件解压到目标路径
                    entry.ExtractToFile(destinationPath);
                }
            }
        }
    }
}
