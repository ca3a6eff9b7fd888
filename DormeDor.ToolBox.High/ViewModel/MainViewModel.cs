/*
 * Holds one machine's advanced-protection state: the master switch (Power), each sub-protection's
 * status in the Tag of its HighProtectListMenu entry, and the price and tooltip. Init reads all
 * statuses through DataTransfer. Under cloud-center login with the switch on, it checks billing,
 * and a nonzero error code turns the switch off on the machine. Every Init path ends in
 * DealCommon, which sets sub-item visibility and may auto-enable after a jump. execute_Save writes
 * the master switch (param 0) or one sub-protection (param k), and its set calls upload their
 * result as an operation log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using PC.Common;
using System.Windows;
using JRpc.DataTransfer;
using GalaSoft.MvvmLight.Messaging;

namespace DormeDor.ToolBox.High.ViewModel
{
    /// <summary>
    /// 描述：主体页面视图模型
    /// </summary>
    public class MainViewModel : DialogViewModel
    {
        #region Init
        /// <summary>
        /// Starts true; Init sets it false when not logged in through the cloud center and the OEM
        /// config lacks USB-key support, and this class never sets it true again.
        /// </summary>
        bool _powerEnabled = true;
        /// <summary>
        /// 是否由跳转进入
        /// </summary>
        public bool IsFromJump
        {
            // Only read and cleared in this class; while true, a switch read as off is either
            // turned on by DealCommon or, when not logged in, answered with a login notice, and
            // either path clears it so this happens once.
            get;
            set;
        }

        /// <summary>
        /// Menu entry of type WebShell, taken in the constructor.
        /// </summary>
        FuncMeunVO func;
        /// <summary>
        /// 对应类型信息
        /// </summary>
        public FuncMeunVO Func
        {
            get
            {
                return func;
            }
            set
            {
                if (func != value)
                {
                    func = value;
                    RaisePropertyChanged("Func");
                }
            }
        }
        /// <summary>
        /// 开关
        /// </summary>
        public bool PowerEnabled
        {
            get
            {
                return _powerEnabled;
            }
            set
            {
                if (_powerEnabled != value)
                {
                    _powerEnabled = value;
                    RaisePropertyChanged("PowerEnabled");
                }
            }
        }

        string _price = "";
        /// <summary>
        /// Holds extramsg from the last billing check; Price shows it while the switch is off and
        /// is emptied when it is turned on.
        /// </summary>
        string _defaultPrice = "";
        /// <summary>
        /// 显示价格
        /// </summary>
        public string Price
        {
            get
            {
                return _price;
            }
            set
            {
                if (_price != value)
                {
                    _price = value;
                    RaisePropertyChanged("Price");
                }
            }
        }

        string _operateToolTip = "";
        /// <summary>
        /// 鼠标提示
        /// </summary>
        public string OperateToolTip
        {
            get
            {
                return _operateToolTip;
            }
            set
            {
                if (_operateToolTip != value)
                {
                    _operateToolTip = value;
                    RaisePropertyChanged("OperateToolTip");
                }
            }
        }

        string defaultFuncDesc;
        /// <summary>
        /// 功能列表
        /// </summary>
        FuncMeunViewModel _menuModel;
        public FuncMeunViewModel MenuModel
        {
            get
            {
                return _menuModel;
            }
            set
            {
                _menuModel = value;
                this.RaisePropertyChanged("MenuModel");
            }
        }

        /// <summary>
        /// 保护详情
        /// </summary>
        public RelayCommand DetailCommand
        {
            get;
            set;
        }

        public RelayCommand WhiteSetCommand
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// ViewModel的实例构造
        /// </summary>
        public MainViewModel(string machineId)
            : base(machineId)
        {
            Func = FuncMeunViewModel.CreateInstance(machineId).GetMeunByType(eFuncType.WebShell);
            this.defaultFuncDesc = Func.FuncDesc;

            this.DetailCommand = new RelayCommand(() =>
            {
                string link = LinkHelper.GetLinkAddress(LinkType.Proxy_WebShell);
                // A null, empty or whitespace link shows an error instead of opening the browser.
                if (string.IsNullOrWhiteSpace(link))
                {
                    PC.Common.MessageBox.Show(this.ViewBaseWin, "获取网络地址失败！");
                    return;
                }

                Resource.OpenBrower(link);
            });

            this.WhiteSetCommand = new RelayCommand(() =>
            {
                // 刷新授权列表
                IMessengerEx.Send(new NotificationMessage("1", eFuncType.AdminLoginProtectUI, MachineId), PC.Common.eNotifyType.PROTECT_AUTHORITY_CHANGED);
            });

            this.MenuModel = FuncMeunViewModel.CreateInstance(machineId);
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        public void Init(Action act = null)
        {
            // Each branch of the end handler below clears the mask again; in the unpaid branch
            // this happens only after the switch-off write returns.
            ShowMask = true;

            DataTransfer dt = new DataTransfer();

            dt.get_adv_protect_status += new get_adv_protect_status_delegate((uint[] status, ECR ec, object user_param) =>
            {
                // Index 0 is the master switch and index i fills menu entry i-1, e.g. status
                // {1,0,1} gives Power true, entry 0 Tag 0, entry 1 Tag 1; Tag holds a uint here,
                // which the converters read through ToString.
                for (int i = 0; i < status.Length; i++)
                {
                    if (i == 0)
                    {
                        this.Power = status[i] == 1;
                    }
                    else
                    {
                        this.MenuModel.HighProtectListMenu[i - 1].Tag = status[i];
                    }
                }
            });

            dt.get_adv_protect_status_end += new get_adv_protect_status_end_delegate((ECR ec, object user_param) =>
            {
                // Billing is checked only under cloud-center login and only while the switch reads
                // on.
                if (Resource.LoginMode == eLoginMode.CloudCenter)
                {
                    if(Power)
                    {
                        List<HttpsPostParam> httpParams = new List<HttpsPostParam>();

                        httpParams.Add(new HttpsPostParam() { Key = "newMachineId", Value = MachineId });
                        httpParams.Add(new HttpsPostParam() { Key = "func", Value = eCloudAPIType.BadAdvProtectPk3.ToString() });

                        Action<HttpsResult> callback = delegate(HttpsResult httpResult)
                        {
                            // Saved whatever the error code, so a later switch-off can show this
                            // price.
                            _defaultPrice = httpResult.extramsg;

                            // A nonzero code turns the switch off locally and on the machine; OEM
                            // clients show no price.
                            if (httpResult.errorcode != "0")
                            {
                                this.Price = _defaultPrice;
                                this.Power = false;

                                //#LXBD-144 设置一键开关非正式版允许设置
                                //#LXBD-193 精简原有界面定制功能，OEM版暂时只保留开启/屏蔽Web后门上传、一键关闭防护等自身定义功能
                                if (YSClient.ClientConfig.ClientType == eClientType.OEM)
                                {
                                    this.Price = "";
                                }

                                DataTransfer dataTransfer = new DataTransfer();
                                dataTransfer.set_adv_protect_status_end += new set_adv_protect_status_end_delegate((ECR ecr, object user_params) =>
                                {
                                    // ECR testing false means the write failed; the message is
                                    // posted to the UI thread.
                                    if (!ecr)
                                    {
                                        this.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            PC.Common.MessageBox.Show(this.ViewBaseWin, ecr.Desc());
                                        }));
                                    }

                                    ShowMask = false;

                                    // DealCommon runs even when the write failed.
                                    DealCommon(act);
                                });
                                // Writes value 0 to index 0, the master switch.
                                dataTransfer.call_set_adv_protect_status_async(hids, new uint[] { 0 }, new uint[] { 0 }, null);
                                return;
                            }

                            ShowMask = false;
                            DealCommon(act);
                        };

                        // Returns without clearing the mask; the callback clears it when the cloud
                        // reply arrives.
                        CloudAPIHelper.ExecAPI(eCloudAPIType.GetBadAdvProtectPk3, httpParams, true, true, false, false, callback);
                        return;
                    }
                    
                    ShowMask = false;
                    DealCommon(act);
                }
                else
                {
                    ShowMask = false;

                    // USB-key OEM clients keep the switch usable without login; others get it
                    // disabled with a tooltip.
                    if (!YSClient.OEMConfig.IsSupportUsbKey)
                    {
                        //未登录不允许设置
                        PowerEnabled = false;
                        OperateToolTip = "请使用云中心账号登录设置";
                        if (IsFromJump && !this.Power)
                        {
                            // Clearing the flag here stops DealCommon from auto-enabling the
                            // switch while not logged in.
                            IsFromJump = false;
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                PC.Common.MessageBox.Show(this.ViewBaseWin, "请使用云中心账号登录设置");
                            }));
                        }
                    }

                    DealCommon(act);
                }
            });

            // Requests indexes 0 to 10; the per-value handler above maps each to Power or a menu
            // entry.
            dt.call_get_adv_protect_status_async(hids, new uint[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, null);
        }


        /// <summary>
        /// 处理
        /// </summary>
        void DealCommon(Action act)
        {
            #region
            //设置防护子功能显示状态
            this.MenuModel.HighProtectListMenu.ToList().ForEach(a =>
            {
                // Sub-protection toggles are shown only while the master switch is on.
                a.ShowOpen = this.Power ? Visibility.Visible : Visibility.Collapsed;
            });

            if (IsFromJump && !Power)
            {
                // After a jump the switch is set on and saved through execute_Save(0), posted to
                // the dispatcher so it runs after this handler, with the usual confirmation and
                // billing.
                Power = true;
                IsFromJump = false;

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    execute_Save(0);
                }));
            }
            #endregion

            if (act != null)
            {
                // Runs after visibility is set, and once per Init on every branch.
                act();
            }
        }

        #region Command
        /// <summary>
        /// 保存（重写父类方法）
        /// </summary>
        protected override void execute_Save(object param)
        {
            //开关
            if (param == null)
            {
                return;
            }
            // Text that is not a number makes uint.Parse throw; "0" selects the master switch and
            // "3" selects menu entry 2.
            uint type = uint.Parse(param.ToString());
            if (type == (uint)EnumHighProtect.eAdvProtectStatus)
            {
                this.ShowMask = true;

                //#LXBD-144 设置一键开关非正式版允许设置
                if (YSClient.OEMConfig.IsSupportUsbKey && Resource.LoginMode == eLoginMode.NoLogin)
                {
                    //非授权状态的OEM版
                    this.MenuModel.HighProtectListMenu.ToList().ForEach(a =>
                    {
                        a.ShowOpen = this.Power ? Visibility.Visible : Visibility.Collapsed;
                    });

                    DataTransfer dataTransfer = new DataTransfer();
                    dataTransfer.set_adv_protect_status_end += new set_adv_protect_status_end_delegate((ECR ecr, object user_params) =>
                    {
                        ClientLog.UploadLogToCloudCenter(MachineId, "DataTransfer.call_set_adv_protect_status_async", string.Format("{0}高级防护开关-单机Key版", Power ? "开启" : "关闭"), Power ? OperationLogType.ActiveProtect : OperationLogType.UnactiveProtect, ecr, ecr.Desc());
                        ShowMask = false;

                        if (!ecr)
                        {
                            // On failure Power is flipped back to match the machine.
                            this.Power = !this.Power;
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                PC.Common.MessageBox.Show(this.ViewBaseWin, ecr.Desc());
                            }));

                            return;
                        }

                        //#LXBD-111 (OEM单机Key版 消息发送)
                        IMessengerEx.Send(new NotificationMessage(eFuncType.WebShell, Power, MachineId), PC.Common.eNotifyType.PROTECT_FUNC_CHANGED);
                    });
                    dataTransfer.call_set_adv_protect_status_async(hids, new uint[] { 0 }, new uint[] { Power ? 1u : 0u }, null);
                    return;
                }

                // Turning on warns of monthly billing; turning off warns of lost protection.
                string confirmText = Power ? "此功能为按月收费功能，确定要开通吗？" : "关闭高级防护后将无法防御未知的安全威胁，确定要关闭吗？";

                //提示
                //#LXBD-13 防护，弹出框中的“是”更改过来。
                if (PC.Common.MessageBox.Show(this.ViewBaseWin, confirmText, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    // Cancel flips Power back and clears the mask, so nothing is sent.
                    this.Power = !this.Power;
                    ShowMask = false;
                    return;
                }

                Action<HttpsResult> setCallback = delegate(HttpsResult httpResult)
                {
                    // Billing accepted: the view is updated and listeners notified before the
                    // machine write, and a failed write then shows its error but leaves Power as
                    // set.
                    if (httpResult.errorcode == "0")
                    {
                        //设置防护子功能显示状态
                        this.MenuModel.HighProtectListMenu.ToList().ForEach(a =>
                        {
                            a.ShowOpen = this.Power ? Visibility.Visible : Visibility.Collapsed;
                        });

                        // On, no price shows; off, the last billing price shows again.
                        Price = this.Power ? "" : _defaultPrice;

                        //#LXBD-111 消息发送
                        IMessengerEx.Send(new NotificationMessage(eFuncType.WebShell, Power, MachineId), PC.Common.eNotifyType.PROTECT_FUNC_CHANGED);

                        DataTransfer dataTransfer = new DataTransfer();
                        dataTransfer.set_adv_protect_status_end += new set_adv_protect_status_end_delegate((ECR ecr, object user_params) =>
                        {
                            ClientLog.UploadLogToCloudCenter(MachineId, "DataTransfer.call_set_adv_protect_status_async", string.Format("{0}高级防护开关", Power ? "开启" : "关闭"), Power ? OperationLogType.ActiveProtect : OperationLogType.UnactiveProtect, ecr, ecr.Desc());
                            ShowMask = false;

                            if (!ecr)
                            {
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    PC.Common.MessageBox.Show(this.ViewBaseWin, ecr.Desc());
                                }));
                            }
                        });
                        dataTransfer.call_set_adv_protect_status_async(hids, new uint[] { 0 }, new uint[] { Power ? 1u : 0u }, null);
                        return;
                    }

                    ShowMask = false;
                    // Billing refused: Power is flipped back and the cloud error message is shown.
                    this.Power = !this.Power;

                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        PC.Common.MessageBox.Show(this.ViewBaseWin, httpResult.errormeg);
                    }));
                };
                SetState(setCallback);
            }
            else
            {
                // Tag holds the value to write; reading it through ToString accepts both the uint
                // from Init and the "0"/"1" text written back below.
                uint subValue = uint.Parse(this.MenuModel.HighProtectListMenu[(int)type - 1].Tag.ToString());

                DataTransfer dataTransfer = new DataTransfer();
                dataTransfer.set_adv_protect_status += new set_adv_protect_status_delegate((ECR ec, object user_param) =>
                {
                });
                dataTransfer.set_adv_protect_status_end += new set_adv_protect_status_end_delegate((ECR ec, object user_param) =>
                {
                    // Logged before the result is checked, so failed attempts are logged too.
                    ClientLog.UploadLogToCloudCenter(MachineId, "DataTransfer.call_set_adv_protect_status_async", string.Format("{0}{1}开关-高级防护", subValue == 1 ? "开启" : "关闭", this.MenuModel.HighProtectListMenu[(int)type - 1].FuncName), subValue == 1 ? OperationLogType.ActiveProtect : OperationLogType.UnactiveProtect, ec, ec.Desc());

                    if (!ec)
                    {
                        // On failure Tag is set to the opposite text, e.g. a failed write of 1
                        // leaves "0"; the message box has no owner window.
                        this.MenuModel.HighProtectListMenu[(int)type - 1].Tag = subValue == 1 ? "0" : "1";

                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            PC.Common.MessageBox.Show(ec.Desc());
                        }));
                    }
                });
                // Writes only the one index, e.g. type 3 with value 1.
                dataTransfer.call_set_adv_protect_status_async(hids, new uint[] { type }, new uint[] { subValue }, null);
            }
        }

        #endregion

        #region Method
        /// <summary>
        /// 设置状态
        /// </summary>
        private void SetState(Action<HttpsResult> callback)
        {
            List<HttpsPostParam> httpParams = new List<HttpsPostParam>();

            httpParams.Add(new HttpsPostParam() { Key = "newMachineId", Value = MachineId });
            httpParams.Add(new HttpsPostParam() { Key = "func", Value = eCloudAPIType.BadAdvProtectPk3.ToString() });
            // Sends the new state as an integer, 1 for on and 0 for off.
            httpParams.Add(new HttpsPostParam() { Key = "status", Value = this.Power ? "1" : "0", IsInt32 = true });

            Action<HttpsResult> callback_delegate = delegate(HttpsResult httpResult)
            {
                // A null callback makes the cloud reply be ignored.
                if (callback != null)
                {
                    callback(httpResult);
                }
            };

            // Runs the cloud SetBadAdvProtectPk3 call with the parameters above, handing each
            // reply to the wrapper.
            PC.Common.CloudAPIHelper.ExecAPI(PC.Common.eCloudAPIType.SetBadAdvProtectPk3, httpParams, true, true, false, false, callback_delegate);
        }
        #endregion

        /// <summary>
        /// 资源释放
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
