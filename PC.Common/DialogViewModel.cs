/*
 * Base of the panels' view models: the machine they work on, the state every panel view binds
 * (switch, loading mask, dialog title and result), the owner window and UI dispatcher, and the
 * Save, Closed and Loaded commands that run the overridable execute_* methods.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace PC.Common
{
    public class DialogViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Builds the view model of the given type for one machine through its (string) constructor.
        /// </summary>
        public static DialogViewModel CreateViewModel(string machineId, Type type)
        {
            return Activator.CreateInstance(type, machineId) as DialogViewModel;
        }

        public DialogViewModel()
        {
            Dispatcher = new UIDispatcher(System.Windows.Threading.Dispatcher.CurrentDispatcher);
            SaveCommand = new RelayCommand<object>(p => execute_Save(p), p => canExecute_Save(p));
            ClosedCommand = new RelayCommand<object>(p => execute_Closed(p));
            ViewModel_LoadedCommand = new RelayCommand<object>(p => execute_ViewModel_Loaded(p));

            // Any property may decide whether Save is allowed (ADName in the add-domain dialog).
            // Properties change on agent callbacks too, so the re-query goes through the UI thread.
            PropertyChanged += (s, e) => Dispatcher.BeginInvoke(new Action(SaveCommand.RaiseCanExecuteChanged));
        }

        public DialogViewModel(string machineId)
            : this()
        {
            MachineId = machineId;
            hids = new string[] { machineId };
        }

        public string MachineId { get; private set; }

        /// <summary>
        /// Host ids handed to the agent's calls.
        /// </summary>
        protected string[] hids;

        public UIDispatcher Dispatcher { get; private set; }

        // Held as object so the class also loads where WPF's assemblies are missing (the tests).
        object viewBaseWin;
        public Window ViewBaseWin
        {
            get { return viewBaseWin as Window; }
            set { viewBaseWin = value; }
        }

        bool power;
        public bool Power
        {
            get { return power; }
            set { Set(ref power, value); }
        }

        bool showMask;
        public bool ShowMask
        {
            get { return showMask; }
            set { Set(ref showMask, value); }
        }

        string maskMessage = "正在加载，请稍候...";
        public string MaskMessage
        {
            get { return maskMessage; }
            set { Set(ref maskMessage, value); }
        }

        string dlgTitle;
        public string DlgTitle
        {
            get { return dlgTitle; }
            set { Set(ref dlgTitle, value); }
        }

        bool? dialogResult;
        public bool? DialogResult
        {
            get { return dialogResult; }
            set { Set(ref dialogResult, value); }
        }

        public RelayCommand<object> SaveCommand { get; private set; }

        public RelayCommand<object> ClosedCommand { get; private set; }

        /// <summary>
        /// Run by a view once it is loaded.
        /// </summary>
        public RelayCommand<object> ViewModel_LoadedCommand { get; private set; }

        protected virtual bool canExecute_Save(object param)
        {
            return true;
        }

        protected virtual void execute_Save(object param)
        {
        }

        protected virtual void execute_Closed(object param)
        {
        }

        protected virtual void execute_ViewModel_Loaded(object param)
        {
        }

        public virtual void Dispose()
        {
            Cleanup();
        }
    }

    /// <summary>
    /// The UI thread's dispatcher, which the view models post to from the agent's callbacks. It
    /// posts at normal priority through the overload that Mono implements too, so the tests run
    /// the posts.
    /// </summary>
    public class UIDispatcher
    {
        readonly Dispatcher dispatcher;

        public UIDispatcher(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public DispatcherOperation BeginInvoke(Delegate method)
        {
            return dispatcher.BeginInvoke(DispatcherPriority.Normal, method);
        }
    }
}
