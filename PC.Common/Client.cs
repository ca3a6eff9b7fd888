/*
 * The host client's side of the panels: its settings (login mode, client kind, USB-key support and
 * link addresses, read from the host's App.config appSettings), the browser, the notifications sent
 * to the host, the operation log and the cloud center's request and reply shapes.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using GalaSoft.MvvmLight.Messaging;

namespace PC.Common
{
    public enum eLoginMode
    {
        NoLogin,
        CloudCenter
    }

    public enum eClientType
    {
        Standard,
        OEM
    }

    public enum LinkType
    {
        Proxy_WebShell
    }

    public enum eNotifyType
    {
        PROTECT_FUNC_CHANGED,
        PROTECT_AUTHORITY_CHANGED
    }

    public enum OperationLogType
    {
        Open,
        Close,
        Add,
        Del,
        ActiveProtect,
        UnactiveProtect
    }

    public enum eCloudAPIType
    {
        BadAdvProtectPk3,
        GetBadAdvProtectPk3,
        SetBadAdvProtectPk3
    }

    static class Settings
    {
        public static T Read<T>(string key, T defaultValue) where T : struct
        {
            T value;
            string text = ConfigurationManager.AppSettings[key];
            return Enum.TryParse(text, true, out value) ? value : defaultValue;
        }
    }

    public static class Resource
    {
        public static eLoginMode LoginMode
        {
            get { return Settings.Read("LoginMode", eLoginMode.NoLogin); }
        }

        public static void OpenBrower(string url)
        {
            Process.Start(url);
        }
    }

    public static class YSClient
    {
        public static class ClientConfig
        {
            public static eClientType ClientType
            {
                get { return Settings.Read("ClientType", eClientType.Standard); }
            }
        }

        public static class OEMConfig
        {
            public static bool IsSupportUsbKey
            {
                get { return string.Equals(ConfigurationManager.AppSettings["IsSupportUsbKey"], "true", StringComparison.OrdinalIgnoreCase); }
            }
        }
    }

    public static class LinkHelper
    {
        public static string GetLinkAddress(LinkType type)
        {
            return ConfigurationManager.AppSettings[type.ToString()];
        }
    }

    /// <summary>
    /// Notifications to the host, sent on MvvmLight's default messenger with the type as token.
    /// </summary>
    public static class IMessengerEx
    {
        public static void Send(NotificationMessage message, eNotifyType type)
        {
            Messenger.Default.Send(message, type);
        }
    }

    public static class ClientLog
    {
        /// <summary>
        /// Hands one operation's entry to the cloud center.
        /// </summary>
        public static void UploadLogToCloudCenter(string machineId, string api, string operation, OperationLogType type, bool result, string resultDesc)
        {
            CloudAPIHelper.UploadLog(string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}",
                DateTime.Now, machineId, api, operation, type, result ? "成功" : "失败", resultDesc));
        }
    }

    public class HttpsPostParam
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public bool IsInt32 { get; set; }
    }

    /// <summary>
    /// A cloud center reply: errorcode "0" is success, errormeg its message, extramsg the extra text
    /// (the price for billing calls).
    /// </summary>
    public class HttpsResult
    {
        public string errorcode { get; set; }
        public string errormeg { get; set; }
        public string extramsg { get; set; }
    }
}
