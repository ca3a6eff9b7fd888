/*
 * Code-behind for the add-domain input. On load it focuses and selects the text box. Pressing
 * Enter with non-blank text runs the DataContext's SaveCommand, which closes the dialog with a
 * true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DormeDor.Web.HostProtect
{
	/// <summary>
	/// JDomainName.xaml 的交互逻辑
	/// </summary>
	public partial class JDomainName : UserControl
	{
		public JDomainName()
		{
			this.InitializeComponent();

            this.txtDomainName.KeyDown += new KeyEventHandler(txtDomainName_KeyDown);
            this.Loaded += new RoutedEventHandler(JDomainName_Loaded);
		}

        void JDomainName_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtDomainName.Focus();
            this.txtDomainName.SelectAll();
        }

        void txtDomainName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            // The trimmed-blank check matches canExecute_Save, because Execute is called here
            // without consulting CanExecute.
            if (string.IsNullOrEmpty(txtDomainName.Text.Trim())) return;
            if (this.DataContext == null || !(this.DataContext is PC.Common.DialogViewModel)) return;

            ((PC.Common.DialogViewModel)this.DataContext).SaveCommand.Execute(null);
        }
	}
}
