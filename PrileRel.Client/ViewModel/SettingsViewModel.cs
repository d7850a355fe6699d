/*
 * Backs the settings panel's four buttons: cash in, cash out, requests and log out, each a
 * RelayCommand<string> whose can-execute check returns true. Cash in works only by sending a
 * messenger notification, with the button's command parameter passed through unchanged as the
 * payload. Cash out and log out first read the cash-in ids in AppSettings. From those ids they
 * decide between a dialog, a summary view request or an immediate logout, while requests only pops
 * a message box.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using PrileRel.Model;
using PrileRel.Service;
using System;
using System.Windows;

namespace PrileRel.Client.ViewModel
{
    public class SettingsViewModel : BaseViewModel
    {
        private RelayCommand<string> cashInButtonPressCommand;
        private RelayCommand<string> cashOutButtonPressCommand;
        private RelayCommand<string> requestsButtonPressCommand;
        private RelayCommand<string> logOutButtonPressCommand;
        private IDataService _dataService;
        public static ProgressDialogController controller = null;

        public System.Windows.Input.ICommand CashInButtonPressCommand
        {
            get { return cashInButtonPressCommand; }
            // Like the other three command setters, this casts with as, so a command of any other
            // type leaves the field null.
            set { cashInButtonPressCommand = value as RelayCommand<string>; }
        }
        public System.Windows.Input.ICommand CashOutButtonPressCommand
        {
            get { return cashOutButtonPressCommand; }
            set { cashOutButtonPressCommand = value as RelayCommand<string>; }
        }

        public System.Windows.Input.ICommand RequestsButtonPressCommand
        {
            get { return requestsButtonPressCommand; }
            set { requestsButtonPressCommand = value as RelayCommand<string>; }
        }

        public System.Windows.Input.ICommand LogOutButtonPressCommand
        {
            get { return logOutButtonPressCommand; }
            set { logOutButtonPressCommand = value as RelayCommand<string>; }
        }

        // Instantiate new ViewModel using DataService class
        public SettingsViewModel(IDataService dataService)
        {
            _dataService = dataService;

            // Commands are created once here; the view binds to the ICommand properties and passes
            // its button parameter as the string argument.
            cashInButtonPressCommand = new RelayCommand<string>(CashInButtonPress, CanCashInButtonPress);
            cashOutButtonPressCommand = new RelayCommand<string>(CashOutButtonPress, CanCashOutButtonPress);
            requestsButtonPressCommand = new RelayCommand<string>(RequestsButtonPress, CanRequestsButtonPress);
            logOutButtonPressCommand = new RelayCommand<string>(LogOutButtonPress, CanLogOutButtonPress);
        }

        private static bool CanCashInButtonPress(string button)
        {
            return true;
        }
        public void CashInButtonPress(string button)
        {
            // The command parameter is forwarded unchanged as the payload of the CashIn message.
            Messenger.Default.Send<string>(button, PrileRel.Client.Message.Events.CashIn);
        }

        private static bool CanCashOutButtonPress(string button)
        {
            return true;
        }

        public async void CashOutButtonPress(string button)
        {

            // A cash-in id counts as absent when null, empty or "0". The dialog appears only when
            // both the current and the last id are absent, so having only a last cash-in id still
            // opens the summary view.
            if (string.IsNullOrEmpty(AppSettings.CASHIN_ID) || AppSettings.CASHIN_ID == "0")
            {
                if (string.IsNullOrEmpty(AppSettings.LAST_CASHIN_ID) || AppSettings.LAST_CASHIN_ID == "0")
                {
                    // The dialog is awaited and the method returns, so no ShowSummaryView message
                    // goes out in this case.
                    await DialogCordinator.ShowMessageAsync(this, "You are not cashed in.", string.Empty);
                    return;
                }

            }
            Messenger.Default.Send<string>(button, PrileRel.Client.Message.Events.ShowSummaryView);
        }

        private static bool CanRequestsButtonPress(string button)
        {
            return true;
        }
        public void RequestsButtonPress(string button)
        {
            MessageBox.Show("Request Button Pressed");
        }

        private static bool CanLogOutButtonPress(string button)
        {
            return true;
        }

        public async void LogOutButtonPress(string button)
        {
            // With no current cash-in, logout is immediate: IsLogin is cleared and broadcast as a
            // bool message with no token. Otherwise the summary view is requested with the button
            // parameter, instead of clearing IsLogin here.
            if (string.IsNullOrEmpty(AppSettings.CASHIN_ID) || AppSettings.CASHIN_ID == "0")
            {
                BaseViewModel.IsLogin = false;
                Messenger.Default.Send<bool>(BaseViewModel.IsLogin);
            }
            else
            {
                Messenger.Default.Send<string>(button, PrileRel.Client.Message.Events.ShowSummaryView);
            }
        }
    }
}
