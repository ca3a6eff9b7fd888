/*
 * Sets up the panel. It loads the XAML, gets a MainViewModel for the given machine id from the
 * shared DialogViewModel factory, and starts its status read before binding it as DataContext. On
 * OEM clients the detail button is hidden.
 */
using System.Windows;
using System.Windows.Controls;
using PC.Common;
using DormeDor.ToolBox.High.ViewModel;

namespace DormeDor.ToolBox.High
{
    /// <summary>
    /// 主页面
    /// </summary>
    public partial class MainUI
    {
        MainViewModel viewModel;

        /// <summary>
        /// 基础页面
        /// </summary>
        public MainUI(string machineId)
        {
            MainUIEx(machineId);
        }

        void MainUIEx(string machineId)
        {
            this.InitializeComponent();

            viewModel = PC.Common.DialogViewModel.CreateViewModel(machineId, typeof(MainViewModel)) as MainViewModel;
            // Init only starts an asynchronous status read, so it can run before DataContext is
            // set; its callbacks fill bound properties later.
            viewModel.Init();
            base.DataContext = viewModel;
            this.Loaded += (sender, e) => viewModel.ViewBaseWin = Window.GetWindow(this);

            if (PC.Common.YSClient.ClientConfig.ClientType == eClientType.OEM)
            {
                //#LXBD-193 精简原有界面定制功能，OEM版暂时只保留开启/屏蔽Web后门上传、一键关闭防护等自身定义功能
                //#LXBD-268 精简高级防护(OEM版屏蔽高级防护列表明细，只保存一键关闭/开启高级防护功能)
                this.btnDetail.Visibility = Visibility.Collapsed;
            }
        }
    }
}
