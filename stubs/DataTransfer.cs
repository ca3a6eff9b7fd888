/*
 * STAND-IN for the protection agent that runs on each server, reached through JRpc.DataTransfer.
 * The real agent is a server that cannot be had here. This one keeps each host's state in this
 * process: the advanced-protection statuses (indexes 0 to 8) and each web-filter configuration
 * document, which starts with no host_protect_on node. It really applies the sets, adds, deletes
 * and attribute sets it is sent, answers with what it was last told, and answers on another
 * thread, as a server does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json.Linq;
using PC.Common;

namespace JRpc.DataTransfer
{
    public delegate void get_adv_protect_status_delegate(uint[] status, ECR ec, object user_param);
    public delegate void get_adv_protect_status_end_delegate(ECR ec, object user_param);
    public delegate void set_adv_protect_status_delegate(ECR ec, object user_param);
    public delegate void set_adv_protect_status_end_delegate(ECR ec, object user_param);
    public delegate void webfilter_config_end_delegate(string xml, ECR ec, object user_param);

    public class DataTransfer
    {
        const int StatusCount = 9;

        class Host
        {
            public readonly uint[] Status = new uint[StatusCount];
            public readonly Dictionary<string, XmlDocument> Configs = new Dictionary<string, XmlDocument>();
        }

        static readonly Dictionary<string, Host> hosts = new Dictionary<string, Host>();

        public event get_adv_protect_status_delegate get_adv_protect_status;
        public event get_adv_protect_status_end_delegate get_adv_protect_status_end;
        public event set_adv_protect_status_delegate set_adv_protect_status;
        public event set_adv_protect_status_end_delegate set_adv_protect_status_end;
        public event webfilter_config_end_delegate webfilter_config_end;

        static Host GetHost(string hid)
        {
            Host host;
            if (!hosts.TryGetValue(hid, out host))
            {
                host = new Host();
                hosts.Add(hid, host);
            }
            return host;
        }

        static ECR Ok()
        {
            return new ECR(0, "成功");
        }

        static void Answer(Action answer)
        {
            Task.Run(answer);
        }

        /// <summary>
        /// Reports each host's statuses for the requested indexes it holds, then the end.
        /// </summary>
        public void call_get_adv_protect_status_async(string[] hids, uint[] indexes, object user_param)
        {
            Answer(() =>
            {
                foreach (string hid in hids)
                {
                    uint[] status;
                    lock (hosts)
                    {
                        Host host = GetHost(hid);
                        status = indexes.Where(i => i < StatusCount).Select(i => host.Status[i]).ToArray();
                    }
                    get_adv_protect_status?.Invoke(status, Ok(), user_param);
                }
                get_adv_protect_status_end?.Invoke(Ok(), user_param);
            });
        }

        public void call_set_adv_protect_status_async(string[] hids, uint[] indexes, uint[] values, object user_param)
        {
            Answer(() =>
            {
                ECR ec = Ok();
                if (indexes.Any(i => i >= StatusCount))
                {
                    ec = new ECR(2, "无效的防护序号");
                }
                else
                {
                    lock (hosts)
                    {
                        foreach (string hid in hids)
                        {
                            for (int i = 0; i < indexes.Length; i++)
                            {
                                GetHost(hid).Status[indexes[i]] = values[i];
                            }
                        }
                    }
                }
                set_adv_protect_status?.Invoke(ec, user_param);
                set_adv_protect_status_end?.Invoke(ec, user_param);
            });
        }

        /// <summary>
        /// Answers with the configuration document at the path, for the first host.
        /// </summary>
        public void call_get_webfilter_config_async(string[] hids, string path, object user_param)
        {
            ChangeConfig(hids, path, user_param, doc => Ok());
        }

        /// <summary>
        /// Adds the JSON's elements under the parent node (the root when the parent is empty), or
        /// deletes the children of the parent that match them. "@attributes" holds attributes.
        /// </summary>
        public void call_set_webfilter_config_async(string[] hids, string path, bool add, string parent, string json, object user_param)
        {
            ChangeConfig(hids, path, user_param, doc =>
            {
                XmlNode parentNode = string.IsNullOrEmpty(parent) ? doc.DocumentElement : doc.SelectSingleNode(parent);
                if (parentNode == null)
                {
                    return new ECR(3, "节点不存在：" + parent);
                }

                foreach (JProperty property in JObject.Parse(json).Properties())
                {
                    XmlElement element = ToElement(doc, property);
                    if (add)
                    {
                        parentNode.AppendChild(element);
                        continue;
                    }

                    XmlNode match = parentNode.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.OuterXml == element.OuterXml);
                    if (match == null)
                    {
                        return new ECR(4, "配置项不存在：" + element.InnerText);
                    }
                    parentNode.RemoveChild(match);
                }
                return Ok();
            });
        }

        public void call_set_webfilter_attr_async(string[] hids, string path, string xpath, string attribute, string value, object user_param)
        {
            ChangeConfig(hids, path, user_param, doc =>
            {
                XmlElement node = doc.SelectSingleNode(xpath) as XmlElement;
                if (node == null)
                {
                    return new ECR(3, "节点不存在：" + xpath);
                }
                node.SetAttribute(attribute, value);
                return Ok();
            });
        }

        /// <summary>
        /// Applies the change to each host's document (kept only where it succeeds) and answers
        /// with the first host's document as it then stands.
        /// </summary>
        void ChangeConfig(string[] hids, string path, object user_param, Func<XmlDocument, ECR> change)
        {
            Answer(() =>
            {
                ECR ec = Ok();
                string xml = null;
                lock (hosts)
                {
                    foreach (string hid in hids)
                    {
                        Dictionary<string, XmlDocument> configs = GetHost(hid).Configs;
                        XmlDocument doc;
                        if (!configs.TryGetValue(path, out doc))
                        {
                            doc = new XmlDocument();
                            doc.LoadXml("<config/>");
                        }

                        XmlDocument changed = (XmlDocument)doc.CloneNode(true);
                        ECR result = change(changed);
                        if (result)
                        {
                            configs[path] = changed;
                        }
                        else
                        {
                            ec = result;
                        }
                        xml = xml ?? (result ? changed : doc).OuterXml;
                    }
                }
                webfilter_config_end?.Invoke(xml, ec, user_param);
            });
        }

        static XmlElement ToElement(XmlDocument doc, JProperty property)
        {
            XmlElement element = doc.CreateElement(property.Name);
            JObject children = property.Value as JObject;
            if (children == null)
            {
                element.InnerText = (string)property.Value ?? string.Empty;
                return element;
            }

            foreach (JProperty child in children.Properties())
            {
                if (child.Name == "@attributes")
                {
                    foreach (JProperty attribute in ((JObject)child.Value).Properties())
                    {
                        element.SetAttribute(attribute.Name, (string)attribute.Value);
                    }
                }
                else
                {
                    element.AppendChild(ToElement(doc, child));
                }
            }
            return element;
        }
    }
}
