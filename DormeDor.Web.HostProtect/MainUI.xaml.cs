/*
 * Hosts the panel for one machine. It builds a MainViewModel through
 * DialogViewModel.CreateViewModel with the machine id and sets it as the DataContext, so the XAML
 * bindings reach Power, both lists and the commands.
 */
using System.Windows;
using System.Windows.Controls;

using PC.Common;

namespace DormeDor.Web.HostProtect
{
	/// <summary>
	/// MainUI.xaml 的交互逻辑
	/// </summary>
	public partial class MainUI : UserControl
	{
        MainViewModel viewModel = null;

        public MainUI(string machineId)
        {
            MainUIEx(machineId);
        }

		void MainUIEx(string machineId)
		{
            this.InitializeComponent();

            // The as cast yields null if the factory returns another type, leaving the view
            // unbound.
            this.viewModel = PC.Common.DialogViewModel.CreateViewModel(machineId, typeof(MainViewModel)) as MainViewModel;
            this.DataContext = this.viewModel;
            this.Loaded += new RoutedEventHandler(MainUI_Loaded);
		}

        void MainUI_Loaded(object sender, RoutedEventArgs e)
        {
            this.viewModel.ViewBaseWin = Window.GetWindow(this);
            this.viewModel.ViewModel_LoadedCommand.Execute(null);
        }
    }
}
