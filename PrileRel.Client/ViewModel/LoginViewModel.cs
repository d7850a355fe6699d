/*
 * Drives a PIN keypad login screen. Digit presses build up a PIN of up to four characters, and the
 * clear command empties it. The login command validates the PIN, loads connection and station
 * settings from the application config into AppSettings, and broadcasts the PIN on the messenger
 * with the Events.Login token. Validation failures set BaseViewModel.IncorrectLogin instead of
 * throwing, and all three commands are always enabled.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using PrileRel.Client.Message;
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Input;

namespace PrileRel.Client.ViewModel
{
    public class LoginViewModel : BaseViewModel
    {
        RelayCommand<string> digitButtonPressCommand;
        RelayCommand<string> loginButtonPressCommand;
        RelayCommand<string> clearButtonPressCommand;

   
        public ICommand DigitButtonPressCommand
        {
            get
            {
                return digitButtonPressCommand;
            }
            set
            {
                digitButtonPressCommand = value as RelayCommand<string>;
            }
        }

        public ICommand LoginButtonPressCommand
        {
            get
            {
                return loginButtonPressCommand;
            }
            set
            {
                loginButtonPressCommand = value as RelayCommand<string>;
            }
        }

        public ICommand ClearButtonPressCommand
        {
            get
            {
                return clearButtonPressCommand;
            }
            set
            {
                clearButtonPressCommand = value as RelayCommand<string>;
            }
        }

     


        public LoginViewModel()
        {
            // Starting from null rather than an empty string makes a login with no digits entered
            // report "Please Enter Pin".
            _pindisplay = null;
            digitButtonPressCommand = new RelayCommand<string>(DigitButtonPress, CanDigitButtonPress);
            loginButtonPressCommand = new RelayCommand<string>(LoginButtonPress, CanLoginButtonPress);
            clearButtonPressCommand = new RelayCommand<string>(ClearButtonPress, CanClearButtonPress);
        }

        private string _pindisplay;
        public string PinDisplay
        {
            get
            {
                return _pindisplay;
            }
            set
            {
                _pindisplay = value;
                RaisePropertyChanged("PinDisplay");
            }
        }


        static bool CanLoginButtonPress(string button)
        {
            return true;
        }
        /// <summary>
        /// One command serves both login and reset: only the parameter "login" attempts a login,
        /// and any other value clears the PIN to null.
        /// </summary>
        public void LoginButtonPress(string button)
        {
            try
            {
                

                if (button == "login")
                {

                    if (_pindisplay == null)
                    {
                        BaseViewModel.IncorrectLogin = "Please Enter Pin";
                        return;
                    }

                    // Rejects shorter PINs such as "123". The empty string left by
                    // ClearButtonPress also lands here with length 0, rather than in the null
                    // check above.
                    if (_pindisplay.Length < 4)
                    {
                        BaseViewModel.IncorrectLogin = "Please Enter Correct 4 Ditgit PIN";
                        return;
                    }

                    try
                    {
                        AppSettings.BASE_URL = ConfigurationManager.AppSettings["client_url"].ToString();
                        AppSettings.PRINT_TO_FILE = ConfigurationManager.AppSettings["print_to_file"].ToString();
                        AppSettings.SYNC_AFTER = Convert.ToDouble(ConfigurationManager.AppSettings["sync_after"].ToString());
                        AppSettings.STATION_ID = ConfigurationManager.AppSettings["station_id"].ToString();
                        AppSettings.DRAWER_NAME = ConfigurationManager.AppSettings["drawer_name"].ToString();

                    }
                    catch(Exception)
                    {
                        // Only BASE_URL is reset. Settings assigned before the failing key keep
                        // their new values, later ones keep their old values, and the login
                        // message is still sent afterwards.
                        AppSettings.BASE_URL = string.Empty;
                    }
                    // Recipients registered for string messages with the Events.Login token
                    // receive the entered PIN and carry the login on from here.
                    Messenger.Default.Send(_pindisplay, PrileRel.Client.Message.Events.Login);
                    return;
                }
                else
                {
                    PinDisplay = null;
                    return;
                }
                
            }
            catch (Exception ex)
            {
                // Any exception from the handler is shown to the user instead of escaping the
                // command.
                MessageBox.Show(ex.Message);
            }
           
        }

        static bool CanClearButtonPress(string Button)
        {
            return true;
        }
        /// <summary>
        /// Every parameter value clears the PIN to an empty string, whether or not it is "cl".
        /// </summary>
        public void ClearButtonPress(string Button)
        {
            try
            {
                if (Button == "cl")
                {
                    PinDisplay = "";
                }
                else
                {
                    PinDisplay = "";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        static bool CanDigitButtonPress(string button)
        {
            return true;
        }
        /// <summary>
        /// Appends the key's text while the PIN is shorter than four characters: "12" plus "3"
        /// gives "123", while "1234" plus "5" stays "1234". A null or empty PIN is simply replaced
        /// by the key text. The length is checked before appending, so the four-character cap holds
        /// only for single-character keys.
        /// </summary>
        public void DigitButtonPress(string button)
        {

            if (!String.IsNullOrEmpty(this._pindisplay))
            {
                if (this._pindisplay.Length >= 4)
                {
                    PinDisplay = this._pindisplay;
                }
                else
                {
                    PinDisplay = this._pindisplay + button;
                }
            }
            else
            {
                PinDisplay = button;
            }
        }
    }
}
