/*
 * Base view model that gives pages two shared navigation commands. Each command is created on
 * first access and cached in its field. Running a command resolves the MainViewModel from the
 * Ninject kernel at that moment and switches to the settings page or the vertical-tunnels page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.Abstract;

using Ninject;


namespace BRADENO.App.ViewModels
{
    public class PageViewModelBase : ObservableRecipient
    {
        public PageViewModelBase() : base()
        {

        }

        #region Commands
        private RelayCommand _showSettings;

        public RelayCommand CommandShowSettings
        {
            get => _showSettings ?? (_showSettings = new RelayCommand(ExecuteCommandShowSettings, CanExecuteCommandShowSettings));
        }
        void ExecuteCommandShowSettings()
        {
            NinjectKernel.GetStandardKernel().Get<MainViewModel>().NavigateToSettings();
        }
        /// <summary>
        /// Always true, so bound controls stay enabled and the command never needs re-evaluating.
        /// </summary>
        bool CanExecuteCommandShowSettings()
        {
            return true;
        }
        private RelayCommand _showVertTunnels;

        public RelayCommand CommandShowVertTunnels
        {
            get => _showVertTunnels ?? (_showVertTunnels = new RelayCommand(ExecuteCommandShowVertTunnels, CanExecuteCommandShowVertTunnels));
        }
        void ExecuteCommandShowVertTunnels()
        {
            NinjectKernel.GetStandardKernel().Get<MainViewModel>().NavigateToVertTunnels();
        }
        bool CanExecuteCommandShowVertTunnels()
        {
            return true;
        }
        #endregion
    }
}
