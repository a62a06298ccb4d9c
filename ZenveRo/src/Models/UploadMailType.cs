/*
 * Tells whether an upload record is a whole account or a single mail item.
 */
using Microsoft.Office.Interop.Outlook;
using System.Security.Policy;
using ZenveRo.Function;

namespace ZenveRo.Models
{
    internal enum UploadMailType
    {
        Account,  //已上传账户
        MailItem, //邮件
    }
}
