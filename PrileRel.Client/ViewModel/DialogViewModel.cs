/*
 * Holds a dialog's message text and broadcasts it as a plain string through the default MVVM Light
 * messenger when its command runs.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;

namespace PrileRel.Client.ViewModel
{

    /// <summary>
    /// Sample ViewModel used inside a Dialog window
    /// </summary>
    public class DialogViewModel : ViewModelBase
    {
        private string _dialogMessage;
        private RelayCommand _sendMessageCommand;

        /// <summary>
        /// Initializes a new instance of the ViewModel class.
        /// </summary>
        public DialogViewModel()
        {

        }

        public string DialogMessage
        {
            get
            {
                return _dialogMessage;
            }
            set
            {
                // Returning early on an unchanged value avoids raising PropertyChanged when a
                // binding writes back the same text.
                if (_dialogMessage == value)
                {
                    return;
                }

                _dialogMessage = value;
                RaisePropertyChanged("DialogMessage");
            }
        }

        public RelayCommand SendMessageCommand
        {
            get
            {
                // Created on first read and reused afterwards, so every binding shares one command
                // instance.
                return _sendMessageCommand
                    ?? (_sendMessageCommand = new RelayCommand(SendMessage));
            }
        }

        private void SendMessage()
        {
            // No token is given, so only recipients registered for string messages without a token
            // receive the text, null included.
            Messenger.Default.Send(DialogMessage);
        }
    }
}
