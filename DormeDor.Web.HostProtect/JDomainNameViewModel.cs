/*
 * Backs the add-domain dialog. It holds the typed name in ADName and sets DialogResult, which
 * MainViewModel reads through ShowSubDialog before using the name. Save is enabled only for
 * non-blank text and sets DialogResult true, and closing sets it false.
 */
using GalaSoft.MvvmLight;
using PC.Common;
using System.Windows;


namespace DormeDor.Web.HostProtect
{
    public class JDomainNameViewModel : DialogViewModel
    {
        private string adName = string.Empty;
        public string ADName
        {
            get
            {
                return adName;
            }
            set
            {
                if (adName != value)
                {
                    adName = value;

                    RaisePropertyChanged("ADName");
                }
            }
        }

        #region constructor
        public JDomainNameViewModel()
        {
            this.DlgTitle = "新增域名";
        }
        #endregion

        #region override
        protected override bool canExecute_Save(object param)
        {
            // Whitespace-only names cannot be saved, but a name with surrounding spaces is kept as
            // typed.
            return (!string.IsNullOrWhiteSpace(ADName));
        }

        protected override void execute_Save(object param)
        {
            this.DialogResult = true;
        }

        protected override void execute_Closed(object param)
        {
            this.DialogResult = false;
        }
        #endregion
    }
}
