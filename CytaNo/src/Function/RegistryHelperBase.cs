/*
 * Stores and restores per-user settings under HKEY_CURRENT_USER, and wraps a file-open dialog and
 * a text-file save. The path properties are virtual and built from RegistryBasePath, so one
 * override moves every derived path. Single values are read and written generically, optionally
 * passed through Encode or Decode so that the registry holds Base64 ciphertext. Lists live in
 * their own subkey as values named "1", "2" and so on, rewritten in full on each save. The file
 * dialog reads and stores its last folder through the same registry helpers.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace CytaNo.Function
{
    public class RegistryHelperBase
    {
        // 【公用】
        public readonly int DefaultIndex = 0;
        public readonly int DefaultInteger = 0;
        public readonly string DefaultString = "";
        public readonly string DefaultDateTimeString = "0";
        public readonly string DefaultDictionary = "{}";
        public readonly string DefaultJson = "{}";
        public readonly int DefaultIntegerNegative = -1;
        public readonly bool DefaultBoolFalse = false;
        public readonly bool DefaultBoolTrue = true;
        /// <summary>
        /// The app, common and window paths below all extend this one. For example,
        /// RegistryCommonPath is this base, then the app root segment, then "Common\\".
        /// </summary>
        public virtual string RegistryBasePath { get { return "software\\ZallaRix\\CytaNo\\"; } }     // 基础路径
        public virtual string RegistryAppRootPath { get { return RegistryBasePath + "JalbetorAI\\"; } }           // 本应用程序主路径
        public virtual string RegistryCommonPath { get { return RegistryAppRootPath + "Common\\"; } }            // 通用配置路径
        public virtual string RegistryWindowPath { get { return RegistryAppRootPath + "Window\\"; } }            // 窗口配置路径
        public virtual string RegistryJalbetorConfig { get { return RegistryBasePath + "OutlookToolsConfig"; } }       // Jalbetor配置
        public virtual string RegistryJalbetorLocalAIConfig { get { return "software\\JalbetorForExcel\\DlgConfig\\LocalAI\\"; } }       // JalbetorAI配置
        public readonly string RegistryWindowWidth = "WindowWidth";
        public readonly string RegistryWindowHeight = "WindowHeight";
        public readonly string RegistryTextKey = "Text";
        public readonly string RegistryParts = "Parts";
        public readonly string RegistryIndex = "Index";
        public readonly string RegistrySelectedKey = "Selected";
        public readonly string RegistryValueKey = "Value";
        public readonly string RegistryVisibilityKey = "Visibility";

        // 【应用程序配置信息存储】
        #region ... 封装工具 ...
        /// <summary>
        /// 用来判断是不是第一次启动
        /// </summary>
        /// <param name="aRegistryPath">注册表文件夹路径</param>
        /// <returns></returns>
        public bool DoesRegistryPathExist(string aRegistryPath)
        {
            // The path is relative to HKEY_CURRENT_USER. True means the subkey already exists, for
            // example after an earlier write.
            return Registry.CurrentUser.OpenSubKey(aRegistryPath) != null;
        }

        /// <summary>
        /// 从注册表中读值
        /// </summary>
        /// <typeparam name="T">值类型</typeparam>
        /// <param name="aRegistryPath">注册表文件夹路径</param>
        /// <param name="aRegistryKey">注册表键</param>
        /// <param name="aDefaultValue">默认值</param>
        /// <param name="aDecrypt">不为真时表示不需要解释</param>
        /// <returns></returns>
        public T ReadValueFromRegistry<T>(string aRegistryPath, string aRegistryKey, T aDefaultValue, bool aDecrypt = false)
        {
            object tgbValue = aDefaultValue;

            try
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(aRegistryPath, true))
                {
                    if (rk is not null)
                    {
                        var tgbValueRegistry = rk.GetValue(aRegistryKey, aDefaultValue);
                        if (tgbValueRegistry is not null)
                        {
                            if (aDecrypt)
                            {
                                var tmpRegistryValue = tgbValueRegistry.ToString();
                                tmpRegistryValue = this.Decode(tmpRegistryValue);
                                tgbValue = tmpRegistryValue;
                            }
                            else
                            {
                                // Convert.ChangeType uses the current culture here, unlike the
                                // invariant culture in ReadListFromRegistry.
                                tgbValue = (T)Convert.ChangeType(tgbValueRegistry, typeof(T));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return (T)tgbValue;
        }

        /// <summary>
        /// Converts every value in the subkey to T using the invariant culture. Items follow the
        /// order of GetValueNames, not the numeric value names. A missing subkey gives an empty
        /// list. Nothing is caught, so a failed conversion propagates to the caller.
        /// </summary>
        public List<T> ReadListFromRegistry<T>(string aRegistryPath, string aSubKeyName)
        {
            List<T> tList = new();

            var tRegistryPath = System.IO.Path.Combine(aRegistryPath, aSubKeyName);

            // 打开注册表路径
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(tRegistryPath))
            {

                if (rk is not null)
                {
                    // 循环读取所有值
                    foreach (var item in rk.GetValueNames())
                    {
                        var tRegValue = rk.GetValue(item);
                        if (tRegValue is not null)
                        {
                            // 读取的数据就是字符串值
                            T typedValue = (T)Convert.ChangeType(tRegValue, typeof(T), CultureInfo.InvariantCulture);

                            tList.Add(typedValue);
                        }
                    }
                }
            }

            return tList;
        }

        /// <summary>
        /// 将值写入注册表
        /// </summary>
        /// <typeparam name="T">值类型</typeparam>
        /// <param name="aRegistryPath">注册表路径</param>
        /// <param name="aRegistryKey">注册表键</param>
        /// <param name="aRegistryValue">注册表键的值</param>
        /// <param name="Encrypt">是否加密</param>
        public void WriteValueToRegistry<T>(string aRegistryPath, string aRegistryKey, T aRegistryValue, bool Encrypt=false)
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(aRegistryPath))
                {
                    if (Encrypt)
                    {
                        var tRegistryValue = aRegistryValue.ToString();
                        tRegistryValue = this.Encode(tRegistryValue);
                        rk?.SetValue(aRegistryKey, tRegistryValue);
                    }
                    else
                    {
                        rk?.SetValue(aRegistryKey, aRegistryValue);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Replaces the whole list. Existing values are deleted first, so a shorter list leaves no
        /// stale entries: writing ["a","b"] over three items leaves only "1"="a" and "2"="b". An
        /// empty list leaves the subkey present but empty. Nothing here is caught.
        /// </summary>
        public void WriteListToRegistry<T>(string aRegistryPath, string aSubKeyName, List<T> aRegistryValue)
        {
            var tRegistryPath = System.IO.Path.Combine(aRegistryPath, aSubKeyName);

            // 打开要删除值的子键
            using (RegistryKey keyToDeleteValue = Registry.CurrentUser.OpenSubKey(tRegistryPath, true)) // 注意激活最后的布尔值
            {
                if (keyToDeleteValue is not null)
                {
                    // 删除子键下所有的值
                    foreach (var item in keyToDeleteValue.GetValueNames())
                    {
                        keyToDeleteValue.DeleteValue(item, throwOnMissingValue: false); // throwOnMissingValue设置为false，如果值不存在则不抛出异常
                    }
                }
            }

            // 如果列表为空则不需要再写入了
            if (aRegistryValue.Count == 0)
            {
                return;
            }

            // 创建新的子键
            {
                using (RegistryKey keyToCreate = Registry.CurrentUser.CreateSubKey(tRegistryPath))
                {
                    // 循环添加每一个值
                    for (int i = 0; i < aRegistryValue.Count; i++)
                    {
                        keyToCreate.SetValue((i + 1).ToString(CultureInfo.InvariantCulture), aRegistryValue[i]); // 键名为1递增
                    }
                }
            }
        }

        /// <summary>
        /// 保存文本列表到文件
        /// </summary>
        /// <param name="aFilePath">文件路径</param>
        /// <param name="aList">文本列表</param>
        /// <param name="aEncoding">文本编码</param>
        public bool SaveListToFile(string aFilePath, List<string> aList, Encoding aEncoding = null)
        {
            try
            {
                if (aEncoding is null)
                {
                    aEncoding = Encoding.UTF8;
                }

                // 使用Path.GetDirectoryName来获取文件夹部分  
                string directoryPath = Path.GetDirectoryName(aFilePath);

                // 检查文件夹部分是否存在
                if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
                {
                    // 如果不存在，则创建文件夹  
                    Directory.CreateDirectory(directoryPath);
                }

                File.WriteAllLines(aFilePath, aList, aEncoding);
                return true;
            }
            catch (Exception ex)
            {
            }

            return false;
        }
        #endregion

        #region ... 获取文件路径 ...
        /// <summary>
        /// Single-file form: clears aFileName, runs the multi-select version with one selection
        /// allowed and returns its first entry. Returns false when the dialog is cancelled or
        /// fails.
        /// </summary>
        public bool GetFileNameFromDialog(ref string aFileName, string aFileFilter, string aName = " ", string aTitleId = "")
        {
            try
            {
                aFileName = string.Empty;

                List<string> tFileList = new();

                var tRes = GetFileNameFromDialog(tFileList, aFileFilter, false, aName, aTitleId);
                if (!tRes)
                {
                    return false;
                }

                aFileName = tFileList[0];

                return true;
            }
            catch
            {
            }

            return false;
        }
        /// <summary>
        /// WinForms filter syntax: a description, a pipe, then the semicolon-separated patterns the
        /// dialog matches.
        /// </summary>
        public readonly string AudioFileFiter = "Audio Files (*.flac;*.mp3;*.mp4;*.mpeg;*.mpga;*.m4a;*.ogg;*.wav;*.webm)|*.flac;*.mp3;*.mp4;*.mpeg;*.mpga;*.m4a;*.ogg;*.wav;*.webm";
        public readonly string DocumentFileFiter = "Document (*.doc;*.docx;*.txt)|*.doc;*.docx;*.txt";
        public readonly string SelectPathTitle;
        public readonly string SelectFileTitle;
        /// <summary>
        /// Starts the dialog in the folder stored under the value named aName in the app root key,
        /// or the dialog default when nothing is stored. On OK it appends every chosen file to
        /// aFileList without clearing the list, and saves the first file's folder under the same
        /// name for next time. An empty aTitleId selects the "SelectFileTitle" text.
        /// </summary>
        public bool GetFileNameFromDialog(List<string> aFileList, string aFileFilter, bool allowMultiSelect = true, string aName = " ", string aTitleId = "")
        {
            try
            {
                using (System.Windows.Forms.OpenFileDialog tgbDlg = new System.Windows.Forms.OpenFileDialog())
                {
                    string tRegPath = RegistryAppRootPath;

                    var tInitialDirectory = this.ReadValueFromRegistry(tRegPath, aName, DefaultString);

                    tgbDlg.InitialDirectory = tInitialDirectory;
                    tgbDlg.Title = aTitleId == string.Empty ? GlobalHelperBase.CurrentLang.GetXMLText("SelectFileTitle") : GlobalHelperBase.CurrentLang.GetXMLText(aTitleId);
                    tgbDlg.Filter = aFileFilter;
                    tgbDlg.Multiselect = allowMultiSelect;

                    if (tgbDlg.ShowDialog() == DialogResult.OK)
                    {
                        foreach (var item in tgbDlg.FileNames)
                        {
                            aFileList.Add(item);
                        }

                        var tFilePath = Path.GetDirectoryName(tgbDlg.FileName);

                        this.WriteValueToRegistry(tRegPath, aName, tFilePath);

                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }
        #endregion

        #region ... 加密、解密 ...
        //加密方法
        public string Encode(string aSource, string aKey = "")
        {
            string tgbSource = "";

            try
            {
                if (string.IsNullOrEmpty(aKey))
                {
                    aKey = "CHANGEME";
                }

                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {
                    byte[] keyBytes = Encoding.ASCII.GetBytes(aKey);
                    byte[] IVBytes = Encoding.ASCII.GetBytes(aKey);

                    byte[] inputByteArray = Encoding.UTF8.GetBytes(aSource);
                    des.Mode = CipherMode.CBC;
                    des.Key = keyBytes;
                    des.IV = IVBytes;
                    using (MemoryStream mStream = new MemoryStream())
                    {
                        using (CryptoStream cStream = new(mStream, des.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            cStream.Write(inputByteArray, 0, inputByteArray.Length);
                            cStream.FlushFinalBlock();

                            tgbSource = Convert.ToBase64String(mStream.ToArray());
                        }
                    }
                }
            }
            catch
            {
            }

            return tgbSource;
        }
        //解密方法
        public string Decode(string aSource, string aKey = "")
        {
            string tgbSource = "";

            try
            {
                if (string.IsNullOrEmpty(aKey))
                {
                    aKey = "CHANGEME";
                }

                Byte[] inputByteArray = Convert.FromBase64String(aSource);
                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {

                    des.Key = Encoding.ASCII.GetBytes(aKey);
                    des.IV = Encoding.ASCII.GetBytes(aKey);
                    MemoryStream ms = new MemoryStream();
                    using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        // FlushFinalBlock processes the last block and removes the padding, so the
                        // bytes read from ms afterwards are the complete plaintext.
                        cs.FlushFinalBlock();
                        cs.Close();
                    }


                    tgbSource = Encoding.UTF8.GetString(ms.ToArray());
                    ms.Close();
                }
            }
            catch
            {
            }

            return tgbSource;
        }
        #endregion
    }
}
