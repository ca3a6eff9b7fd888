/*
 * Loads the machine's malicious-domain-resolution settings from its remote XML configuration once
 * and shows them as a switch plus white and black lists. If the host_protect_on node is missing,
 * it creates that node with the switch off. The toggle, add and delete commands each call the
 * shared XmlDocumentViewModel for this machine and upload an operation log from the callback. Each
 * of them changes WhiteDomains or BlackDomains, on the dispatcher, only after the remote call
 * reports success. ShowMask is raised before each remote call so the loading overlay covers the
 * panel while it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using System.Windows.Controls;
using PC.Common;

namespace DormeDor.Web.HostProtect
{
	public partial class MainViewModel : DialogViewModel
	{
        #region override

        /// <summary>
        /// Runs on the view's Loaded event. The isLoaded flag keeps a fetched document from being
        /// read twice, so a second Loaded event cannot append the same list items again.
        /// </summary>
        protected override void execute_ViewModel_Loaded(object param)
        {
            if (isLoaded) return;

            // The switch reads off until the fetched document supplies the attribute. The value is
            // also passed to getAttributeValue as its last argument.
            Power = false;
            isLoaded = true;
            this.ShowMask = true;
            xmlViewModel.AsyncGetXmlDocument(XmlDocumentHelper.getXmlPath(Reserve.FuncAllType.MalDnsAnalysis), false, (document) =>
            {
                // With no document, both lists stay empty, the mask is cleared and the next
                // Loaded event fetches again.
                if (document == null)
                {
                    isLoaded = false;
                    this.ShowMask = false;
                    return;
                }
                
                // Whether host_protect_on exists decides between reading the existing
                // configuration and creating a fresh one.
                XmlNodeList nodes = document.SelectNodes("//host_protect_on");
                if (nodes != null && nodes.Count > 0)
                {
                    Power = XmlDocumentHelper.getAttributeValue(document, "//host_protect_on", "bool", Power);

                    // The lists are bound to ListBoxes, so they are filled inside an action posted
                    // to the UI dispatcher.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Each item child under host_protect_black holds one domain in its
                        // InnerText.
                        nodes = document.SelectNodes("//host_protect_on/host_protect_black/item");
                        foreach (XmlNode node in nodes)
                        {
                            // Each black entry is queued as a separate dispatcher action. These
                            // run after the enclosing action returns, so they are added after the
                            // white entries.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                BlackDomains.Add(node.InnerText);
                            }));
                        }

                        nodes = document.SelectNodes("//host_protect_on/host_protect_white/item");
                        foreach (XmlNode node in nodes)
                        {
                            WhiteDomains.Add(node.InnerText);
                        }
                    }));

                    // The mask is cleared here, while the posted list filling may still be waiting
                    // in the dispatcher queue.
                    this.ShowMask = false;
                }
                else
                {

                    //父节点不存在时，创建父节点和属性节点
                    HostProtectEntityXmlJson entity = new HostProtectEntityXmlJson();
                    {
                        // Both lists start empty and the switch attribute is "0", matching the off
                        // value that Power was reset to.
                        entity.host_protect_black = string.Empty;
                        entity.host_protect_white = string.Empty;
                        entity._attributes = new HostProtectEntityAttrXmlJson()
                        {
                            @bool = "0"
                        };
                    }

                    string entityJson = JsonHelper.ToJsonString(new HostProtectXmlJson()
                    {
                            host_protect_on = entity
                    });

                    // A C# property cannot be named @attributes, because the @ only escapes the
                    // identifier. So the property serializes as _attributes and is renamed in the
                    // text. Replace acts on every occurrence in the JSON string.
                    entityJson = entityJson.Replace("_attributes", "@attributes");

                    // An empty parent path is passed here, unlike the host_protect_on/... paths
                    // used when adding or deleting list items.
                    xmlViewModel.add_webfilter_config_async(Reserve.FuncAllType.MalDnsAnalysis, string.Empty, entityJson, (ecr) =>
                    {
                        if (!ecr.Result)
                        {
                            // On failure the mask stays visible with the error text, because
                            // ShowMask is cleared only on success.
                            this.MaskMessage = "操作配置文件失败" + ecr.Message;
                            return;
                        }

                        this.ShowMask = false;
                    });
                }
            });
        }

        #endregion

        /// <summary>
        /// Menu type handed to GetMeunByType to find this panel's Func entry.
        /// </summary>
        private const eFuncType FuncType = eFuncType.MalDnsAnalysis;

        /// <summary>
        /// Guards execute_ViewModel_Loaded so it fetches once per view model, unless no document came.
        /// </summary>
        bool isLoaded;

        /// <summary>
        /// Remote configuration service bound to this machine. Every load, toggle, add and delete
        /// goes through it.
        /// </summary>
        XmlDocumentViewModel xmlViewModel = null;

        public MainViewModel(string machineId)
            : base(machineId)
        {
            xmlViewModel = XmlDocumentViewModel.CreateInstance(machineId);

            this.PowerCommand = new RelayCommand(PowerCommandImplement);
            this.AddWhiteCommand = new RelayCommand<object>(AddWhiteCommandImplement);
            this.DelWhiteCommand = new RelayCommand<object>(DelWhiteCommandImplement);
            this.DelBlackCommand = new RelayCommand<object>(DelBlackCommandImplement);

            this.Func = FuncMeunViewModel.CreateInstance(machineId).GetMeunByType(FuncType);

            // Created before any Loaded event can fire, so the load callback and the commands
            // always find non-null collections.
            WhiteDomains = new ObservableCollection<string>();
            BlackDomains = new ObservableCollection<string>();
        }

        #region 属性
        public FuncMeunVO Func
        {
            get { return func; }
            set
            {
                // Change notification is raised only when a different reference is assigned.
                if (func != value)
                {
                    func = value;
                    RaisePropertyChanged("Func");
                }
            }
        }
        private FuncMeunVO func = null;

        public ObservableCollection<string> WhiteDomains { get; set; }

        public ObservableCollection<string> BlackDomains { get; set; }

        #endregion

        #region 命令定义
        public RelayCommand PowerCommand { get; set; }
        #endregion

        #region 命令实现
        //开关
        void PowerCommandImplement()
        {
            // By the time the CheckBox runs its command, it has already toggled IsChecked and
            // pushed the value through the binding. Power therefore holds the new state, which is
            // sent as "1" or "0".
            this.ShowMask = true;
            xmlViewModel.set_webfilter_attr_async(
                Reserve.FuncAllType.MalDnsAnalysis,
                "//host_protect_on",
                "bool",
                Power ? "1" : "0",
                (ecr) =>
                {
                    // The log is uploaded before the result is checked, so successful and failed
                    // switches are both recorded.
                    ClientLog.UploadLogToCloudCenter(this.MachineId,
                        "DataTransfer.call_set_webfilter_attr_async",
                        string.Format("{0}域名恶意解析防护开关", this.Power ? "开启" : "关闭"),
                        this.Power ? OperationLogType.Open : OperationLogType.Close,
                        ecr,
                        ecr.Desc());

                    if (!ecr)
                    {
                        // The switch goes back to the state the server still holds.
                        this.Power = !this.Power;
                        // The failure message is posted to the UI thread because it is shown from
                        // the service callback.
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            PC.Common.MessageBox.Show(this.ViewBaseWin, "设置失败：" + ecr.Desc());
                        }));
                    }

                    this.ShowMask = false;
                });
        }

        public RelayCommand<object> AddWhiteCommand { get; set; }
        /// <summary>
        /// Both Add buttons in the view use this command. The parameter "1" selects the white list,
        /// and any other non-blank value selects the black list.
        /// </summary>
        void AddWhiteCommandImplement(object obj)
        {
            #region 白名单
            if (obj == null || string.IsNullOrWhiteSpace(obj.ToString()))
            {
                return;
            }

            string OpCode = obj.ToString();

            JDomainNameViewModel vm = new JDomainNameViewModel();
            JDomainName dialogContent = new JDomainName();
            // The dialog returns true only through JDomainNameViewModel's Save. Closing it gives
            // false, and null is also treated as a cancel.
            bool? dlgResult = DialogHelper.ShowSubDialog(dialogContent, "新增域名", vm, this.ViewBaseWin, false);
            if (dlgResult == null || !dlgResult.Value)
            {
                return;
            }

            if (OpCode == "1")
            {
                // The duplicate check is exact, case-sensitive and untrimmed. With "example.com"
                // already listed, "Example.com" or " example.com" passes and is sent to the
                // server.
                if (WhiteDomains.FirstOrDefault(domain => domain == vm.ADName) != null)
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        PC.Common.MessageBox.Show(this.ViewBaseWin, "域名已存在：" + vm.ADName);
                    }));
                    return;
                }
            }
            else
            {
                if (BlackDomains.FirstOrDefault(domain => domain == vm.ADName) != null)
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        PC.Common.MessageBox.Show(this.ViewBaseWin, "域名已存在：" + vm.ADName);
                    }));
                    return;
                }
            }

            // Captured once so the callback logs and adds the same name that was checked.
            string domainName = vm.ADName;

            {

                if (obj == null || string.IsNullOrWhiteSpace(obj.ToString()))
                {
                    return;
                }

                this.ShowMask = true;

                // OpCode picks the parent node. The domain is serialized from an XmlJsonItemVO
                // whose item is the name.
                xmlViewModel.add_webfilter_config_async(
                    Reserve.FuncAllType.MalDnsAnalysis, 
                    OpCode == "1" ? "//host_protect_on/host_protect_white" : "//host_protect_on/host_protect_black",
                    JsonHelper.ToJsonString(new XmlJsonItemVO() { item = domainName }),
                    (result) =>
                    {
                        // result.Tag is cast to ECR for the log description, so the callback
                        // expects the service to put an ECR there.
                        ClientLog.UploadLogToCloudCenter(this.MachineId,
                        "DataTransfer.call_set_webfilter_config_async",
                        string.Format("新增域名{0}{1}-域名恶意解析防护",
                        OpCode == "1" ? "白名单" : "黑名单",
                        domainName),
                        OperationLogType.Add,
                        result.Result,
                        ((ECR)result.Tag).Desc());

                        // The local list changes only after the remote add succeeds, so the view
                        // follows the saved configuration.
                        if (result.Result)
                        {
                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                if (OpCode == "1")
                                {
                                    this.WhiteDomains.Add(domainName);
                                }
                                else
                                {
                                    this.BlackDomains.Add(domainName);
                                }
                            }));
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                PC.Common.MessageBox.Show(this.ViewBaseWin, "新增失败：" + result.Message);
                            }));
                        }

                        this.ShowMask = false;
                    });

            }
            #endregion
        }

        public RelayCommand<object> DelWhiteCommand { get; set; }
        void DelWhiteCommandImplement(object obj)
        {
            if (obj == null || string.IsNullOrWhiteSpace(obj.ToString()))
            {
                return;
            }

            // Code 1 selects the white list in DelImplement, which compares an int, unlike the
            // string "1" used by the add command.
            DelImplement(obj.ToString(), 1);
        }

        public RelayCommand<object> DelBlackCommand { get; set; }
        void DelBlackCommandImplement(object obj)
        {
            #region 黑名单
            if (obj == null || string.IsNullOrWhiteSpace(obj.ToString()))
            {
                return;
            }

            // Any code other than 1 selects the black list.
            DelImplement(obj.ToString(), 2);
            #endregion
        }
        #endregion
        //删除implement
        void DelImplement(string domainName, int OpCode)
        {
            this.ShowMask = true;

            xmlViewModel.del_webfilter_config_async(
                Reserve.FuncAllType.MalDnsAnalysis,
                OpCode == 1 ? "//host_protect_on/host_protect_white" : "//host_protect_on/host_protect_black",
                JsonHelper.ToJsonString(new XmlJsonItemVO() { item = domainName }),
                (result) =>
                {

                    ClientLog.UploadLogToCloudCenter(this.MachineId,
                        "DataTransfer.call_set_webfilter_config_async", string.Format("删除域名{0}{1}-域名恶意解析防护",
                        OpCode == 1 ? "白名单" : "黑名单",
                        domainName),
                        OperationLogType.Del,
                        result.Result,
                        ((ECR)result.Tag).Desc());

                    if (result.Result)
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            if (OpCode == 1)
                            {
                                this.WhiteDomains.Remove(domainName);
                            }
                            else
                            {
                                this.BlackDomains.Remove(domainName);
                            }
                        }));
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            PC.Common.MessageBox.Show(this.ViewBaseWin, "删除失败：" + result.Message);
                        }));
                    }

                    this.ShowMask = false;
                });
        }
    }

    public class HostProtectXmlJson
    {
        /// <summary>
        /// The property name becomes the top-level JSON key host_protect_on. Typing it as object
        /// lets any entity shape be assigned.
        /// </summary>
        public object host_protect_on { get; set; }
    }

    public class HostProtectEntityXmlJson
    {
        public string host_protect_white { get; set; }
        public string host_protect_black { get; set; }
        public HostProtectEntityAttrXmlJson _attributes { get; set; }
    }

    public class HostProtectEntityAttrXmlJson
    {
        /// <summary>
        /// The verbatim @ makes the identifier "bool", so the serialized key is bool, the same
        /// attribute name read at load and written by the switch.
        /// </summary>
        public string @bool { get; set; }
    }
}
