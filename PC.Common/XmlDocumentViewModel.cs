/*
 * One machine's web-filter configuration documents, read and changed through the agent.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using JRpc.DataTransfer;
using Newtonsoft.Json;

namespace PC.Common
{
    /// <summary>
    /// Reads and changes one machine's web-filter configuration documents through DataTransfer,
    /// keeping one instance per machine id. Each call makes a new DataTransfer, subscribes to
    /// webfilter_config_end, and only then starts the request. The answer arrives on the thread
    /// DataTransfer raises the event from, which here is a pool thread, so callers must move UI
    /// work to the UI thread themselves. Changes address a document by its Reserve.FuncAllType, and
    /// getAttributeValue reads switches back from a loaded document. An agent ECR is true only for
    /// code 0.
    /// </summary>
    public static class Reserve
    {
        public enum FuncAllType
        {
            MalDnsAnalysis
        }
    }

    public static class XmlDocumentHelper
    {
        public static string getXmlPath(Reserve.FuncAllType type)
        {
            // The concatenation puts in the enum name, so MalDnsAnalysis gives
            // WebFilter\MalDnsAnalysis.xml under a single backslash.
            return "WebFilter\\" + type + ".xml";
        }

        /// <summary>
        /// Reads an attribute as a switch: "1" is true, "0" false, and the default stands for a
        /// missing node or attribute or any other text.
        /// </summary>
        public static bool getAttributeValue(XmlDocument doc, string xpath, string attribute, bool defaultValue)
        {
            // The cast to XmlElement means an XPath that matches an attribute or a text node also
            // counts as missing and gives the default.
            XmlElement node = doc.SelectSingleNode(xpath) as XmlElement;
            if (node == null || !node.HasAttribute(attribute))
            {
                return defaultValue;
            }

            // The text is compared exactly, so "true", " 1" or "01" all fall to the default.
            switch (node.GetAttribute(attribute))
            {
                case "1": return true;
                case "0": return false;
                default: return defaultValue;
            }
        }
    }

    public static class JsonHelper
    {
        public static string ToJsonString(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }

    /// <summary>
    /// One list entry, serialized as {"item":"..."}.
    /// </summary>
    public class XmlJsonItemVO
    {
        public string item { get; set; }
    }

    /// <summary>
    /// Outcome of a configuration change; Tag holds the agent's ECR.
    /// </summary>
    public class XmlOperateResult
    {
        public bool Result { get; set; }
        public string Message { get; set; }
        public object Tag { get; set; }
    }

    /// <summary>
    /// Result of an agent call: code 0 is success.
    /// </summary>
    public class ECR
    {
        public ECR(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; private set; }
        public string Message { get; private set; }

        public string Desc()
        {
            // Failures append the code: code 3 with message M gives "M（错误码：3）", while success
            // returns the bare message.
            return Code == 0 ? Message : string.Format("{0}（错误码：{1}）", Message, Code);
        }

        public static implicit operator bool(ECR ecr)
        {
            // A null ECR reads as failure rather than throwing, so callbacks can test the result
            // directly.
            return ecr != null && ecr.Code == 0;
        }
    }

    public class XmlDocumentViewModel
    {
        /// <summary>
        /// The cache is keyed by machine id and entries are never removed, so every caller for one
        /// id shares one instance. The lock guards lookup and insert.
        /// </summary>
        static readonly Dictionary<string, XmlDocumentViewModel> instances = new Dictionary<string, XmlDocumentViewModel>();

        public static XmlDocumentViewModel CreateInstance(string machineId)
        {
            lock (instances)
            {
                XmlDocumentViewModel vm;
                if (!instances.TryGetValue(machineId, out vm))
                {
                    vm = new XmlDocumentViewModel(machineId);
                    instances.Add(machineId, vm);
                }
                return vm;
            }
        }

        readonly string[] hids;

        XmlDocumentViewModel(string machineId)
        {
            hids = new string[] { machineId };
        }

        /// <summary>
        /// Hands the agent's document to the callback, or null when the agent fails.
        /// </summary>
        public void AsyncGetXmlDocument(string path, bool useCache, Action<XmlDocument> callback)
        {
            DataTransfer dt = new DataTransfer();
            // The handler is attached before the call starts, because the answer comes on another
            // thread and could otherwise arrive with no handler.
            dt.webfilter_config_end += (xml, ec, user_param) =>
            {
                XmlDocument doc = null;
                if (ec)
                {
                    doc = new XmlDocument();
                    // LoadXml throws on text that isn't well-formed XML, and that happens on the
                    // answering thread.
                    doc.LoadXml(xml);
                }
                // The callback gets null when ec is false, so callers must check it before reading
                // the document.
                callback(doc);
            };
            dt.call_get_webfilter_config_async(hids, path, null);
        }

        public void add_webfilter_config_async(Reserve.FuncAllType type, string parent, string json, Action<XmlOperateResult> callback)
        {
            SetConfig(type, true, parent, json, callback);
        }

        public void del_webfilter_config_async(Reserve.FuncAllType type, string parent, string json, Action<XmlOperateResult> callback)
        {
            SetConfig(type, false, parent, json, callback);
        }

        public void set_webfilter_attr_async(Reserve.FuncAllType type, string xpath, string attribute, string value, Action<ECR> callback)
        {
            DataTransfer dt = new DataTransfer();
            // Only the ECR reaches the caller; the returned document text is dropped.
            dt.webfilter_config_end += (xml, ec, user_param) => callback(ec);
            dt.call_set_webfilter_attr_async(hids, XmlDocumentHelper.getXmlPath(type), xpath, attribute, value, null);
        }

        void SetConfig(Reserve.FuncAllType type, bool add, string parent, string json, Action<XmlOperateResult> callback)
        {
            DataTransfer dt = new DataTransfer();
            // Tag carries the ECR itself so callers can read its code, and Message is its Desc
            // text.
            dt.webfilter_config_end += (xml, ec, user_param) => callback(new XmlOperateResult() { Result = ec, Message = ec.Desc(), Tag = ec });
            dt.call_set_webfilter_config_async(hids, XmlDocumentHelper.getXmlPath(type), add, parent, json, null);
        }
    }
}
