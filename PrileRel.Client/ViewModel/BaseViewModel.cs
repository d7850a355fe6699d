/*
 * Shared base for the client's view models. It holds two kinds of bindable state: per-instance
 * display flags and text, which notify through MvvmLight's RaisePropertyChanged, and static
 * session state such as login, user, ticket scan and checkout text, which every view model shares
 * and which notifies through the static StaticPropertyChanged event. IsOnline and DialogCordinator
 * are static too but raise no notification. Each constructor call resets the shared CheckoutStatus
 * text.
 */
using System;
using GalaSoft.MvvmLight;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using MahApps.Metro.Controls.Dialogs;
using PrileRel.Model;

namespace PrileRel.Client.ViewModel
{
    /// <summary>
    /// Derived view models inherit both the per-instance properties and the statics, so a static
    /// written in one view model is seen by all the others.
    /// </summary>
    public class BaseViewModel : ViewModelBase
    {
        bool isBusy;
        string _currentTime;
        /// <summary>
        /// Fields marked static hold one value for the whole application, not one per view model.
        /// </summary>
        private static bool _HasCashedIn;
        string _CashinMsg;
        string _activityStatus;
        string _connectionStatus;
        private static bool isOnline;

        private bool _isRightCommandVisible;
        private bool _isLeftCommandVisible;
        private bool _isVisible;
        private bool _isExpanderVisible;
        private bool _isFooterVisible; 
        private bool _isTitlebarVisible;
        private string _title;

        private static bool _IsLogin;
        private static string _incorrectLogin;
        private static string _scannedTicket;
        private static int _scannedTicketAttempts;
        private static string _scannedTicketStatus;
        private static string _userName;
        private static string _userRole;
        private static int _thisCashier;
        private static int _allCashier;
        private static string _checkoutStatus;
        private static IDialogCoordinator _dialogCoordinator;

        /// <summary>
        /// The sender is null because the property being reported is static and has no owning
        /// instance.
        /// </summary>
        private static void NotifyStaticPropertyChanged(string propertyName)
        {
            // No null check is needed because the event starts with an empty delegate.
            StaticPropertyChanged(null, new PropertyChangedEventArgs(propertyName));
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public string CurrentTime
        {
            get { return _currentTime; }
            set
            {
                _currentTime = value;
                RaisePropertyChanged("CurrentTime");
            }
        }


        /// <summary>
        /// Each static setter notifies through StaticPropertyChanged under the property's exact
        /// name; WPF uses that name to refresh bindings to the static property.
        /// </summary>
        public static bool HasCashedIn
        {
            get { return _HasCashedIn; }
            set
            {
                _HasCashedIn = value;
                NotifyStaticPropertyChanged("HasCashedIn");
            }
        }

        public string CashinMsg
        {
            get { return _CashinMsg; }
            set
            {
                _CashinMsg = value;
                RaisePropertyChanged("CashinMsg");
            }
        }

        public string ActivityStatus
        {
            get { return _activityStatus; }
            set
            {
                _activityStatus = value;
                RaisePropertyChanged("ActivityStatus");
            }
        }

        public string ConnectionStatus
        {
            get { return _connectionStatus; }
            set
            {
                _connectionStatus = value;
                RaisePropertyChanged("ConnectionStatus");
            }
        }

        /// <summary>
        /// This setter raises no change event, so bindings to IsOnline are not refreshed. Each
        /// write is copied into AppSettings.IsOnline, but the getter reads only the local field, so
        /// a direct write to AppSettings.IsOnline is not seen here.
        /// </summary>
        public static bool IsOnline
        {
            get { return isOnline; }
            set
            {
                isOnline = value;
                AppSettings.IsOnline = value;
            }
        }

        public bool IsRightCommandVisible
        {
            get { return _isRightCommandVisible; }
            set
            {
                _isRightCommandVisible = value;
                RaisePropertyChanged("IsRightCommandVisible");
            }
        }

        public bool IsLeftCommandVisible
        {
            get { return _isLeftCommandVisible; }
            set
            {
                _isLeftCommandVisible = value;
                RaisePropertyChanged("IsLeftCommandVisible");
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                RaisePropertyChanged("IsVisible");
            }
        }

        public bool IsExpanderVisible
        {
            get { return _isExpanderVisible; }
            set
            {
                _isExpanderVisible = value;
                RaisePropertyChanged("IsExpanderVisible");
            }
        }
        public bool IsFooterVisible
        {
            get { return _isFooterVisible; }
            set
            {
                _isFooterVisible = value;
                RaisePropertyChanged("IsFooterVisible");
            }
        }
        public bool IsTitlebarVisible
        {
            get { return _isTitlebarVisible; }
            set
            {
                _isTitlebarVisible = value;
                RaisePropertyChanged("IsTitlebarVisible");
            }
        }

        public  string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }


       
        /// <summary>
        /// Shared across all view models, so a login state set in one view is seen by every view
        /// bound to it.
        /// </summary>
        public static bool IsLogin
        {
            get { return _IsLogin; }
            set
            {
                _IsLogin = value;
                 NotifyStaticPropertyChanged("IsLogin");
            }
        }

        public static string IncorrectLogin
        {
            get { return _incorrectLogin; }
            set
            {
                _incorrectLogin = value;
                NotifyStaticPropertyChanged("IncorrectLogin");
            }
        }

        public static string ScannedTicket
        {
            get { return _scannedTicket; }
            set
            {
                _scannedTicket = value;
                NotifyStaticPropertyChanged("ScannedTicket");
            }
        }

        /// <summary>
        /// No code in this class resets the attempt count; it changes only when assigned.
        /// </summary>
        public static int ScannedTicketAttempts
        {
            get { return _scannedTicketAttempts; }
            set
            {
                _scannedTicketAttempts = value;
                NotifyStaticPropertyChanged("ScannedTicketAttempts");
            }
        }

        public static string ScannedTicketStatus
        {
            get { return _scannedTicketStatus; }
            set
            {
                _scannedTicketStatus = value;
                NotifyStaticPropertyChanged("ScannedTicketStatus");
            }
        }

        public static string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                NotifyStaticPropertyChanged("UserName");
            }
        }
        public static string UserRole
        {
            get { return _userRole; }
            set
            {
                _userRole = value;
                NotifyStaticPropertyChanged("UserRole");
            }
        }

        /// <summary>
        /// The notification string must match this name's exact casing, Thiscashier, or bindings to
        /// it will not update.
        /// </summary>
        public static int Thiscashier
        {
            get { return _thisCashier; }
            set
            {
                _thisCashier = value;
                NotifyStaticPropertyChanged("Thiscashier");
            }
        }
        public static int Allcashier
        {
            get { return _allCashier; }
            set
            {
                _allCashier = value;
                NotifyStaticPropertyChanged("Allcashier");
            }
        }

        public static string CheckoutStatus
        {
            get { return _checkoutStatus; }
            set
            {
                _checkoutStatus = value;
                NotifyStaticPropertyChanged("CheckoutStatus");
            }
        }


        /// <summary>
        /// This is a plain static holder with no notification. It stays null until assigned, so
        /// callers depend on it being set before first use.
        /// </summary>
        public static IDialogCoordinator DialogCordinator
        {
            get { return _dialogCoordinator; }
            set { _dialogCoordinator = value; }
        }

        /// <summary>
        /// Title is set per instance, but CheckoutStatus is static, so constructing any derived
        /// view model also resets the checkout text shown in every view.
        /// </summary>
        public BaseViewModel()
        {
            Title = "PrileRel";
            CheckoutStatus = "Total Due : ";
        }

        /// <summary>
        /// WPF binding recognises a public static event with this name and signature as change
        /// notification for the class's static properties. The empty delegate keeps it non-null.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged = delegate { };
    }

   
}
