/*
 * The client's function menu for one machine: each function's name and description, and the eight
 * advanced sub-protections whose switches the advanced-protection panel shows.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using GalaSoft.MvvmLight;

namespace PC.Common
{
    public enum eFuncType
    {
        WebShell = 1,
        AdminLoginProtectUI = 2,
        MalDnsAnalysis = 118
    }

    public class FuncMeunVO : ObservableObject
    {
        string funcName;
        public string FuncName
        {
            get { return funcName; }
            set { Set(ref funcName, value); }
        }

        string funcDesc;
        public string FuncDesc
        {
            get { return funcDesc; }
            set { Set(ref funcDesc, value); }
        }

        object tag = string.Empty;
        /// <summary>
        /// The entry's status as the agent reported it; empty until then.
        /// </summary>
        public object Tag
        {
            get { return tag; }
            set { Set(ref tag, value); }
        }

        /// <summary>
        /// The entry's position in its list, counted from 1 (the agent's status index).
        /// </summary>
        public int Index { get; set; }

        // Held as object, hidden until set, so the class also loads where WPF's assemblies are
        // missing (the tests).
        object showOpen;
        public Visibility ShowOpen
        {
            get { return showOpen is Visibility ? (Visibility)showOpen : Visibility.Collapsed; }
            set
            {
                if (!value.Equals(showOpen))
                {
                    showOpen = value;
                    RaisePropertyChanged("ShowOpen");
                }
            }
        }
    }

    public class FuncMeunViewModel
    {
        static readonly Dictionary<string, FuncMeunViewModel> instances = new Dictionary<string, FuncMeunViewModel>();

        public static FuncMeunViewModel CreateInstance(string machineId)
        {
            lock (instances)
            {
                FuncMeunViewModel vm;
                if (!instances.TryGetValue(machineId, out vm))
                {
                    vm = new FuncMeunViewModel();
                    instances.Add(machineId, vm);
                }
                return vm;
            }
        }

        readonly Dictionary<eFuncType, FuncMeunVO> menus = new Dictionary<eFuncType, FuncMeunVO>()
        {
            { eFuncType.WebShell, new FuncMeunVO() { FuncName = "高级防护", FuncDesc = "防御WebShell、SQL注入、文件上传等未知的安全威胁" } },
            { eFuncType.MalDnsAnalysis, new FuncMeunVO() { FuncName = "域名恶意解析防护", FuncDesc = "阻止未授权的域名解析到本服务器" } }
        };

        FuncMeunViewModel()
        {
            string[] names = { "自动删除不停产生的WebShell文件", "拦截未知WebShell", "SQL注入", "文件上传", "Struts2漏洞", "反序列化漏洞", "任意文件读取", "命令执行" };
            HighProtectListMenu = new ObservableCollection<FuncMeunVO>();
            for (int i = 0; i < names.Length; i++)
            {
                HighProtectListMenu.Add(new FuncMeunVO() { FuncName = names[i], Index = i + 1 });
            }
        }

        public FuncMeunVO GetMeunByType(eFuncType type)
        {
            FuncMeunVO menu;
            return menus.TryGetValue(type, out menu) ? menu : null;
        }

        /// <summary>
        /// The advanced sub-protections, entry k-1 for agent status index k (1 to 8).
        /// </summary>
        public ObservableCollection<FuncMeunVO> HighProtectListMenu { get; private set; }
    }
}
