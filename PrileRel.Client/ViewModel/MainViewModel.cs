/*
 * Runs the main point-of-sale window. It switches between the login screen and the sales screens,
 * and it handles messenger events for login, cash-in, cash-out, checkout and cart clearing by
 * calling the data service and updating the session values in AppSettings. A checkout saves its
 * sale through the data service in Offline mode. SyncRecords later pushes the saved sales to the
 * server, either on the sync timer's tick or before a cash-out, and SyncRecordsTask makes one task
 * per sale and writes the server keys back to the local record. Every long operation shares one
 * static progress-dialog controller, so each closes its dialog before the next one opens another.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls.Dialogs;
using CommonServiceLocator;
using Newtonsoft.Json.Linq;
using PrileRel.Client.Message;
using PrileRel.Model;
using PrileRel.Service;
using PrileRel.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;

namespace PrileRel.Client.ViewModel
{

    /// <summary>
    /// Main window view model: owns the child view models that fill the window's regions, the clock
    /// and sync timers, and every messenger handler that changes the session.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Every login, sync, cash-in, cash-out and local sale goes through this service.
        /// </summary>
        private IDataService _dataService;

        /// <summary>
        /// Child view models from the service locator. SwitchViews assigns them to the bindable
        /// region properties or clears them, and the handlers below reset their carts, totals and
        /// calculator balance.
        /// </summary>
        private LoginViewModel _loginViewModel;
        private ProductsViewModel _ticketsViewModel;
        private CartViewModel _cartViewModel;
        private CartTotalViewModel _cartTotalViewModel;
        private CalculatorViewModel _calculatorViewModel;
        private DashboardViewModel _dashboardViewModel;
        private SettingsViewModel _settingViewModel;

        /// <summary>
        /// _timer refreshes the clock every second. _syncTimer triggers background syncing every
        /// SYNC_AFTER minutes. Both are DispatcherTimers, so their Tick handlers run on the
        /// dispatcher thread that created them.
        /// </summary>
        public DispatcherTimer _timer, _syncTimer;
        /// <summary>
        /// Static, so every progress dialog in this class writes to the same field. Each flow
        /// assigns it when it opens a dialog and closes it before handing control on.
        /// </summary>
        public static ProgressDialogController controller;


        /// <summary>
        /// The child view models are resolved before any handler is registered, because the
        /// handlers and BindViews use them. The constructor ends by showing the login screen.
        /// </summary>
        public MainViewModel(IDataService dataService, IDialogCoordinator _dialogCoordinator)
        {
            _dataService = dataService;

            _loginViewModel = ServiceLocator.Current.GetInstance<LoginViewModel>();
            _ticketsViewModel = ServiceLocator.Current.GetInstance<ProductsViewModel>();
            _cartViewModel = ServiceLocator.Current.GetInstance<CartViewModel>();
            _calculatorViewModel = ServiceLocator.Current.GetInstance<CalculatorViewModel>();
            _dashboardViewModel = ServiceLocator.Current.GetInstance<DashboardViewModel>();
            _settingViewModel = ServiceLocator.Current.GetInstance<SettingsViewModel>();
            _cartTotalViewModel = ServiceLocator.Current.GetInstance<CartTotalViewModel>();

            DialogCordinator = _dialogCoordinator;

            // The same message goes to ActivityStatus whether or not initialisation failed. The
            // early return only skips the second assignment.
            _dataService.InitializeLocalDatabaseAsync((message, err) =>
            {
                if (err != null)
                {
                    ActivityStatus = message;
                    return;
                }


                ActivityStatus = message;
            });

            // The payload string of a Login message is passed as-is to LoginAsync. The handler
            // reads _syncTimer, which is created further down in this constructor; this works only
            // because the handler runs when a message arrives, after construction has finished.
            Messenger.Default.Register<string>(this, Client.Message.Events.Login, async (loginMessage) =>
              {
                  // Assigning the shared controller here means any dialog still held in that field
                  // is no longer reachable from this class.
                  controller = await DialogCordinator.ShowProgressAsync(this, "Logging In", "Please wait...");
                  controller.SetIndeterminate();
                  _dataService.LoginAsync(async (result, err) =>
                  {
                      // Any service error shows the same incorrect-PIN text, whatever caused it.
                      if (err != null)
                      {
                          IncorrectLogin = "Incorrect PIN.......!!!";
                      }
                      else
                      {
                          // When the response has no status, nothing is stored, IncorrectLogin
                          // keeps its previous text, and only the dialog is closed.
                          if (result.status != null)
                          {
                              if (result.status.ToString() == "ok")
                              {
                                  // A successful login copies the server's session data into the
                                  // static AppSettings, which other code reads as the current
                                  // employee, cash-in and product list.
                                  AppSettings.EMPLOYEE_TOKEN = result.token.ToString();
                                  AppSettings.EMPLOYEE_ID = result.employee.RemoteKey.ToString();
                                  AppSettings.EMPLOYEE_NAME = result.employee.Name.ToString();
                                  // "0" marks "no open cash-in". The CashOut handler treats both
                                  // "0" and an empty value as not cashed in.
                                  AppSettings.CASHIN_ID = (result.cashin != null) ? result.cashin.RemoteKey.ToString() : "0";
                                  AppSettings.LAST_CASHIN_ID = result.last_cashin_id.ToString();
                                  AppSettings.CASHIN = result.cashin;
                                  AppSettings.LAST_CASHIN = result.last_cashin;
                                  AppSettings.CLIENT_NAME = result.client_name.ToString();
                                  AppSettings.EMPLOYEE_ROLE = result.employee.Privilege.Name.ToString();
                                  AppSettings.PRODUCTS = result.products;
                                  // CashinMsg is only set when a cash-in exists. If none exists,
                                  // it keeps whatever value it had before; the logout branch of
                                  // SwitchViews clears it to empty.
                                  if (result.cashin != null)
                                  {
                                      // DateIn is converted to local time before being shown, so
                                      // the message shows the cashier's clock rather than the
                                      // stored value.
                                      DateTime dt = Convert.ToDateTime(result.cashin.DateIn).ToLocalTime();
                                      CashinMsg = "Last cashed in $" + result.cashin.AmountIn + " on " + dt;
                                  }
                                  // HasCashedIn is derived from the message text, not from
                                  // result.cashin, so the two must be kept in step wherever
                                  // CashinMsg changes.
                                  HasCashedIn = !string.IsNullOrEmpty(CashinMsg);
                                  UserName = AppSettings.EMPLOYEE_NAME;
                                  UserRole = AppSettings.EMPLOYEE_ROLE;
                                  Thiscashier = result.this_cashier;
                                  Allcashier = result.all_cashier;
                                  AppSettings.Allcashier = Allcashier;
                                  AppSettings.Thiscashier = Thiscashier;
                                  // IsLogin must be true before SwitchViews runs, because
                                  // SwitchViews reads this property to choose which screen to
                                  // show.
                                  IsLogin = true;
                                  // Only the interval is refreshed here; the sync timer is not
                                  // started on login. It starts through StartTimer after a
                                  // checkout or after a sync finishes.
                                  _syncTimer.Interval = TimeSpan.FromMinutes(AppSettings.SYNC_AFTER);
                                  IncorrectLogin = string.Empty;
                                  // Asks other view models to load their data, then swaps the
                                  // login screen for the sales screens.
                                  Messenger.Default.Send<string>(string.Empty, Client.Message.Events.FetchEventTickets);
                                  SwitchViews();
                              }
                              else
                              {
                                  IncorrectLogin = result.message.ToString(); ;
                              }
                          }

                      }
                      // Reached on every outcome (error, missing status, failure or success), so
                      // the login dialog never stays open after the service answers.
                      await controller.CloseAsync();
                  }, PrileRel.Utils.Mode.Online, loginMessage);
              });

            // Keeps IsOnline in line with the OS network state. SyncRecords checks IsOnline before
            // it contacts the server.
            NetworkChange.NetworkAvailabilityChanged += (sender, e) => 
            {
                IsOnline = e.IsAvailable;
                ConnectionStatus = IsOnline ? "Online" : "Offline";
            };

            // Sets the starting state, because the event above only fires when availability
            // changes.
            IsOnline = NetworkInterface.GetIsNetworkAvailable();
            ConnectionStatus = IsOnline ? "Online" : "Offline";

            _timer = new DispatcherTimer(DispatcherPriority.Render);
            _timer.Interval = TimeSpan.FromSeconds(1);
            // The "hh ... tt" format gives a 12-hour clock with an AM/PM designator.
            _timer.Tick += (sender, args) => { CurrentTime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss tt"); };
            _timer.Start();

            // Created stopped. Login only sets its interval; StartTimer starts it.
            _syncTimer = new DispatcherTimer(DispatcherPriority.Render);
            _syncTimer.Interval = TimeSpan.FromMinutes(AppSettings.SYNC_AFTER);
            _syncTimer.Tick += OnSyncTimerTick;


            // Shows the login screen and registers the remaining message handlers. It must run
            // only once per instance, or each handler would be registered again.
            BindViews();
        }

        #region Properties

        // Login View
        private ViewModelBase _loginView = null;
        /// <summary>
        /// The bindable region properties below each raise PropertyChanged under their own name. A
        /// region is hidden by setting it to null, which SwitchViews does on logout.
        /// </summary>
        public ViewModelBase LoginView
        {
            get { return _loginView; }
            set { _loginView = value; RaisePropertyChanged("LoginView"); }
        }

        private ViewModelBase _leftView = null;
        public ViewModelBase LeftView
        {
            get { return _leftView; }
            set { _leftView = value; RaisePropertyChanged("LeftView"); }
        }

        // Right View
        private ViewModelBase _rightView = null;
        public ViewModelBase RightView
        {
            get { return _rightView; }
            set { _rightView = value; RaisePropertyChanged("RightView"); }
        }

        private ViewModelBase _calculatorView = null;
        public ViewModelBase CalculatorView
        {
            get { return _calculatorView; }
            set { _calculatorView = value; RaisePropertyChanged("CalculatorView"); }
        }

        private ViewModelBase _dashboardView = null;
        /// <summary>
        /// The property name is spelt this way, and the same spelling is passed to
        /// RaisePropertyChanged, so bindings in the view must use it.
        /// </summary>
        public ViewModelBase DashbaordView
        {
            get { return _dashboardView; }
            set { _dashboardView = value; RaisePropertyChanged("DashbaordView"); }
        }

        private ViewModelBase _settingView = null;
        public ViewModelBase SettingView
        {
            get { return _settingView; }
            set { _settingView = value; RaisePropertyChanged("SettingView"); }
        }
        #endregion

        #region Synchronization

        /// <summary>
        /// A timed background sync: no wait dialog, and the result is ignored.
        /// </summary>
        public void OnSyncTimerTick(object sender, EventArgs e)
        {
            SyncRecords((isSynced) =>
          {
          }, false);
        }

        /// <summary>
        /// The IsEnabled guards let StopTimer and StartTimer be called any number of times.
        /// StartTimer also reloads SYNC_AFTER, so a changed setting takes effect the next time the
        /// timer starts.
        /// </summary>
        public void StopTimer()
        {
            if (_syncTimer.IsEnabled)
            {
                _syncTimer.Stop();
            }
        }

        public void StartTimer()
        {
            if (!_syncTimer.IsEnabled)
            {
                _syncTimer.Interval = TimeSpan.FromMinutes(AppSettings.SYNC_AFTER);
                _syncTimer.Start();
            }
        }

        /// <summary>
        /// Pushes locally stored sales to the server and reports through callback: true when there
        /// was nothing to push or every push succeeded, false otherwise. The sync timer is stopped
        /// for the whole run so a tick cannot start an overlapping sync. Every online branch
        /// restarts it, but when offline the callback gets false at once and the timer stays
        /// stopped.
        /// </summary>
        public async void SyncRecords(Action<bool> callback, bool displayWaitDialog)
        {
            StopTimer();
            if (!IsOnline)
            {
    
                callback(false);
                return;
            }

            if (displayWaitDialog)
            {
                // Only the CashOut flow asks for this dialog. Because it goes into the shared
                // controller, each completion path below closes it before invoking the callback,
                // so the callback can open its own dialog.
                controller = await DialogCordinator.ShowProgressAsync(this, "Syncing Local Transactions", "Please wait...");
                controller.SetIndeterminate();
            }

            // A null result and an empty list are both treated as "nothing to sync" and reported
            // as success.
            _dataService.GetLocalDBSalesAsync(async (result, err) =>
           {
               if (result != null)
               {
                   List<ProductSaleModel> sales = result.ToList();
                   if (sales.Count > 0)
                   {
                       // An empty task list here means every task creation threw, so the run is
                       // reported as failed.
                       List<Task> taskList = SyncRecordsTask(sales, displayWaitDialog);
                       if (taskList.Count > 0)
                       {
                           // The continuation runs whether or not WhenAll faulted. Checking
                           // IsFaulted first short-circuits the All, so s.Result is never read
                           // from a faulted task, where it would throw. For example, with three
                           // tasks returning true, true and false, the callback gets false.
                           await Task.WhenAll(taskList.ToArray()).ContinueWith(async t =>
                          {
                              StartTimer();
                              if (displayWaitDialog)
                                  await controller.CloseAsync();
                              callback(!t.IsFaulted && taskList.Cast<Task<bool>>().All(s => s.Result));
                          });
                       }
                       else
                       {
                           StartTimer();
                           if (displayWaitDialog)
                               await controller.CloseAsync();
                           callback(false);
                       }
                   }
                   else
                   {
                       StartTimer();
                       if (displayWaitDialog)
                           await controller.CloseAsync();
                       callback(true);
                   }
               }
               else
               {
                   StartTimer();
                   if (displayWaitDialog)
                       await controller.CloseAsync();
                   callback(true);
               }
           });
        }

        /// <summary>
        /// Starts one thread-pool task per sale, each calling DoTransactionAsyncTask in Online
        /// mode, and returns the tasks without waiting for them. The caller casts them back to
        /// Task&lt;bool&gt;, so every item added must be the Task&lt;bool&gt; created here.
        /// </summary>
        public List<Task> SyncRecordsTask(List<ProductSaleModel> sales, bool displayWaitDialog)
        {
            // index is shared by all the task callbacks and incremented from them, so the "Syncing
            // n/total" text follows completion order, not list order.
            int index = 1;
            int totalSales = sales.Count();
            List<Task> tasksList = new List<Task>();
            if (totalSales > 0)
            {
                foreach (var item in sales)
                {
                    // Only exceptions thrown while creating the task are caught here. Exceptions
                    // thrown inside the task fault that task, and SyncRecords sees them through
                    // IsFaulted.
                    try
                    {
                        Task<bool> task = Task.Run(() => _dataService.DoTransactionAsyncTask((result, err) =>
                        {
                            bool success = false;
                            if (err != null)
                            {
                                LogWriter.LogWrite(err.ToString());
                                success = false;
                            }
                            else
                            {
                                if (result["status"] != null)
                                {
                                    // A "fail" status logs the server's data field and leaves the
                                    // local sale untouched, so the sale is offered again on the
                                    // next sync.
                                    if (result["status"].ToString() == "fail")
                                    {
                                        ActivityStatus = "Error Occured : Please check your internet connection.";
                                        LogWriter.LogWrite(result["data"].ToString());
                                        success = false;
                                    }
                                    else
                                    {
                                        JToken jData = result["data"];
                                        // The cashier counters are overwritten only when the
                                        // server sends a non-empty value. A missing or empty field
                                        // leaves the current count as it is.
                                        if (jData["this_cashier"] != null && !string.IsNullOrEmpty(jData["this_cashier"].ToString()))
                                        {
                                            Thiscashier = Convert.ToInt32(jData["this_cashier"].ToString());
                                        }
                                        if (jData["all_cashier"] != null && !string.IsNullOrEmpty(jData["all_cashier"].ToString()))
                                        {
                                            Allcashier = Convert.ToInt32(jData["all_cashier"].ToString());
                                        }
                                        // A positive remote_key means the server stored the sale.
                                        // The key, its detail keys and the sync time are then
                                        // written back locally. With a key of 0 or less, the local
                                        // record is not updated and only the status text changes.
                                        if (Convert.ToInt32(jData["product_sale"]["remote_key"].ToString()) > 0)
                                        {
                                            item.RemoteKey = Convert.ToInt32(jData["product_sale"]["remote_key"].ToString());
                                            // Maps each detail's local key to its server key. For
                                            // example, a products entry with local_key "3" and
                                            // remote_key "57" gives the detail whose LocalKey is 3
                                            // a RemoteKey of 57. Entries where either value is not
                                            // an integer are skipped, and a repeated local key
                                            // makes Add throw.
                                            Dictionary<int, int> productSaleDetailsDict = new Dictionary<int, int>();
                                            if (jData["products"] != null)
                                            {
                                                foreach (JToken jToken in jData["products"])
                                                {
                                                    var jItem = (JObject)jToken;
                                                    int remoteKey = 0; int localKey = 0;
                                                    if ((Int32.TryParse(jItem["remote_key"].ToString(), out remoteKey)) &&
                                                    (Int32.TryParse(jItem["local_key"].ToString(), out localKey)))
                                                    {
                                                        productSaleDetailsDict.Add(localKey, remoteKey);

                                                    }
                                                }
                                            }
                                            // One timestamp is shared by the sale and its matched
                                            // details, so they carry the same SyncedAt. Details
                                            // with no matching server entry keep their previous
                                            // SyncedAt and RemoteKey.
                                            DateTime dt = DateTime.Now;
                                            foreach (var st in item.Details)
                                            {
                                                if (productSaleDetailsDict.ContainsKey(st.LocalKey))
                                                {
                                                    st.RemoteKey = productSaleDetailsDict[st.LocalKey];
                                                    st.SyncedAt = dt;
                                                }
                                            }
                                            item.SyncedAt = dt;
                                            // The server marks a deleted sale with "1"; any other
                                            // value counts as not deleted.
                                            item.IsDeleted = jData["product_sale"]["is_deleted"].ToString() == "1";
                                            ActivityStatus = string.Format("Syncing {0}/{1}...", index++, totalSales);
                                            _dataService.UpdaeLocalDBSaleAsync((result2, err2) =>
                                            {
                                                if (err2 != null)
                                                {
                                                    LogWriter.LogWrite(err2.ToString());
                                                    success = false;
                                                }
                                                else
                                                {
                                                    // Only the callback for the sale that is last in the
                                                    // list sets the "Last synced" status. Since the
                                                    // tasks run concurrently, it need not be the last
                                                    // one to finish.
                                                    if (item.LocalKey == sales.Last().LocalKey)
                                                    {
                                                        ActivityStatus = string.Format("Last synced at {0}",
                                                        DateTime.Now.ToShortTimeString());

                                                        success = true;
                                                    }
                                                }

                                            }, item);
                                        }
                                        else
                                        {
                                            ActivityStatus = string.Format("Last synced at {0}",
                                                        DateTime.Now.ToShortTimeString());
                                            success = true;
                                        }
                                    }
                                }
                            }
                        }, PrileRel.Utils.Mode.Online, item));
                        tasksList.Add(task);
                    }
                    catch (Exception ex)
                    {
                        LogWriter.LogWrite(ex.ToString());
                    }
                }
            }
            return tasksList;
        }


        #endregion

        #region Other Methods

        /// <summary>
        /// Applies the current IsLogin value to the whole window. Logged in: the sales regions are
        /// shown and the login region is cleared. Logged out: the reverse is done, and the cart,
        /// totals, calculator, cashier counters and session values in AppSettings are reset so the
        /// next user starts empty.
        /// </summary>
        public void SwitchViews()
        {
            if (IsLogin)
            {
                LeftView = _ticketsViewModel;
                RightView = _cartViewModel;
                CalculatorView = _calculatorViewModel;
                DashbaordView = _dashboardViewModel;
                SettingView = _settingViewModel;

                // Clearing LoginView together with setting the sales regions keeps exactly one of
                // the two screens bound at a time.
                LoginView = null;
                IsLeftCommandVisible = true;
                IsTitlebarVisible = true;
                IsExpanderVisible = true;
                IsFooterVisible = true;
                IsRightCommandVisible = true;
            }
            else
            {


                LoginView = _loginViewModel;
                // Clears any digits the last user entered on the login pad.
                _loginViewModel.PinDisplay = string.Empty;

                LeftView = null;
                RightView = null;

                CalculatorView = null;
                DashbaordView = null;
                SettingView = null;

                IsLeftCommandVisible = false;
                IsTitlebarVisible = false;
                IsExpanderVisible = false;
                IsFooterVisible = false;
                IsRightCommandVisible = false;

                // Stopped directly rather than through StopTimer; Stop has no effect on a timer
                // that is already stopped.
                _syncTimer.Stop();
                CashinMsg = string.Empty;

                // The cart and totals get new empty collections instead of being cleared, so
                // bindings receive a PropertyChanged for the replaced object.
                _ticketsViewModel.SomeCollection = null;
                _cartViewModel.CartData = new ObservableCollection<CartModel>();
                _cartTotalViewModel.CartTotalCollection = new ObservableCollection<CartTotalModel>();
                _calculatorViewModel.BalanceDisplayBox = 0.00m;

                AppSettings.EMPLOYEE_TOKEN = string.Empty;
                AppSettings.EMPLOYEE_ID = string.Empty;
                AppSettings.EMPLOYEE_NAME = string.Empty;
                AppSettings.CASHIN_ID = string.Empty;
                AppSettings.CASHIN = null;
                AppSettings.EMPLOYEE_ROLE = string.Empty;
                UserName = string.Empty;
                UserRole = string.Empty;
                Thiscashier = 0;
                Allcashier = 0;
            }
        }

        /// <summary>
        /// Sets the first screen (login only, chrome hidden) and registers the messenger handlers
        /// that run the session after login.
        /// </summary>
        public void BindViews()
        {
            LoginView = _loginViewModel;

            IsLeftCommandVisible = false;
            IsTitlebarVisible = false;
            IsExpanderVisible = false;
            IsFooterVisible = false;
            IsRightCommandVisible = false;

            // The lambda's parameter named IsLogin hides the property inside the lambda, but
            // SwitchViews reads the property, not this payload. Senders therefore set the IsLogin
            // property before sending, as the CashOut handler does.
            Messenger.Default.Register<bool>(this, (IsLogin) =>
            {
                SwitchViews();
            });

            // Relays a ShowTransactions request as a ShowTxView message with an empty payload.
            Messenger.Default.Register<string>(this, PrileRel.Client.Message.Events.ShowTransactions, type =>
            {
                Messenger.Default.Send<string>(string.Empty, PrileRel.Client.Message.Events.ShowTxView);
            });

            Messenger.Default.Register<string>(this, PrileRel.Client.Message.Events.CashIn, async cashin =>
            {
                // Reset before the check, so the next key press on the calculator starts a fresh
                // entry.
                _calculatorViewModel.KeyPressed = false;
                // The amount typed on the calculator is the cash-in amount, and zero is rejected
                // before any dialog or service call.
                if (_calculatorViewModel.BalanceDisplayBox == 0)
                {
                    await DialogCordinator.ShowMessageAsync(this, "Please enter some amount to cash in.", string.Empty);
                }
                else
                {

                    controller = await DialogCordinator.ShowProgressAsync(this, "Cashing in", "Please wait...");
                    controller.SetIndeterminate();
                    _dataService.CashinAsync(async (result, err) =>
                    {
                        // The dialog is closed before the result is looked at, so the modal
                        // messages below do not stack on the progress dialog. When err is set,
                        // nothing further is shown.
                        await controller.CloseAsync();
                        if (err == null)
                        {
                            if (result.status != null)
                            {
                                // A "fail" status means a cash-in is already open. Its date is
                                // read from result.cashin and shown in local time.
                                if (result.status == "fail")
                                {
                                    DateTime dt = Convert.ToDateTime(result.cashin.DateIn).ToLocalTime();
                                    var message = "You are already cashed in (cashed in on " + dt + ")";
                                    DialogCordinator.ShowModalMessageExternal(this, "Already cashed in", message);
                                }
                                else
                                {
                                    DialogCordinator.ShowModalMessageExternal(this, "Cashed in successfully.", string.Empty);
                                    // On success the new cash-in becomes the session's open
                                    // cash-in, and the calculator is cleared so the amount is not
                                    // used again as a sale payment.
                                    AppSettings.CASHIN_ID = result.cashin.RemoteKey.ToString();
                                    AppSettings.CASHIN = result.cashin;
                                    DateTime dt = Convert.ToDateTime(result.cashin.DateIn).ToLocalTime();
                                    CashinMsg = "Last cashed in $" + result.cashin.AmountIn + " on " + dt;
                                    HasCashedIn = !string.IsNullOrEmpty(CashinMsg);
                                    _calculatorViewModel.BalanceDisplayBox = 0.00m;
                                }
                            }
                        }

                    },
                    PrileRel.Utils.Mode.Online, _calculatorViewModel.BalanceDisplayBox);
                }
            });

            Messenger.Default.Register<string>(this, Client.Message.Events.ShowMessage, async message =>
            {
                await DialogCordinator.ShowMessageAsync(this, message, "");
            });

            // The payload "logout" marks a cash-out that should end the session whatever the
            // outcome; any other payload only logs out when the cash-out succeeds. Pending local
            // sales are synced with a wait dialog first, and cash-out goes ahead only if that sync
            // succeeds.
            Messenger.Default.Register<string>(this, Client.Message.Events.CashOut, async cashin =>
            {
                if (string.IsNullOrEmpty(AppSettings.CASHIN_ID) || AppSettings.CASHIN_ID == "0")
                {
                    await DialogCordinator.ShowMessageAsync(this, "You are not cashed in.", string.Empty);
                }
                else
                {
                    // SyncRecords also stops the timer; stopping here as well keeps it off even on
                    // the offline path, where SyncRecords returns before restarting it.
                    StopTimer();
                    SyncRecords(async (isSynced) =>
                 {
                     if (isSynced)
                     {
                         controller = await DialogCordinator.ShowProgressAsync(this, "Cashing out", "Please wait...");
                         controller.SetIndeterminate();

                         // AmountOut is the opening float plus every payment rendered minus the
                         // change given back, over the local sales for this employee and cash-in.
                         // For example, AmountIn 100, credit 20, cash 50 and change 5 give 100 +
                         // 20 + 50 - 5 = 165.
                         List<ProductSaleModel> sales = _dataService.GetLocalSalesByEmployeeAndCashin().ToList();
                         AppSettings.CASHIN.AmountOut = AppSettings.CASHIN.AmountIn +
                                              sales.Sum(s => s.CreditRendered) +
                                              sales.Sum(s => s.CashRendered) -
                                              sales.Sum(s => s.ChangeAmount);
                         _dataService.CashoutAsync((result, err) =>
                         {
                             // On a service error nothing is shown. The session ends only when
                             // logout was asked for.
                             if (err != null)
                             {
                                 if (cashin == "logout")
                                 {
                                     IsLogin = false;
                                     Messenger.Default.Send<bool>(IsLogin);
                                 }
                             }
                             else if (result.status != null)
                             {
                                 if (result.status.ToString() == "fail")
                                 {
                                     // A "fail" status means there is no open cash-in, or it has
                                     // already been cashed out (a non-zero AmountOut).
                                     if (result.cashin == null)
                                     {
                                         DialogCordinator.ShowModalMessageExternal(this, "You are not cashed in.", string.Empty);
                                     }

                                     else if (result.cashin.AmountOut != 0)
                                     {
                                         DialogCordinator.ShowModalMessageExternal(this, "You have already cashed out.", string.Empty);
                                     }

                                     if (cashin == "logout")
                                     {
                                         IsLogin = false;
                                         Messenger.Default.Send<bool>(IsLogin);
                                     }
                                 }
                                 else if (result.cashin != null)
                                 {
                                     AppSettings.CASHIN_ID = "0";
                                     AppSettings.CASHIN = null;
                                     CashinMsg = string.Empty;
                                     HasCashedIn = !string.IsNullOrEmpty(CashinMsg);
                                     if (cashin == "logout")
                                     {
                                         IsLogin = false;
                                         Messenger.Default.Send<bool>(IsLogin);
                                     }
                                     else
                                     {
                                         try
                                         {
                                             IsLogin = false;
                                             Messenger.Default.Send<bool>(IsLogin);

                                         }
                                         catch (Exception ex)
                                         {

                                         }
                                     }
                                 }
                             }
                         }, PrileRel.Utils.Mode.Online);
                         // Closes the dialog once the CashoutAsync call has returned.
                         await controller.CloseAsync();
                     }
                     else
                     {
                         // A failed or offline sync blocks the cash-out, so the till is never
                         // closed while sales are still only stored locally.
                         await DialogCordinator.ShowMessageAsync(this, "Unable to cashout.", string.Empty);
                         if (cashin == "logout")
                         {
                             IsLogin = false;
                             Messenger.Default.Send<bool>(IsLogin);
                         }
                     }
                 }, true);

                }
            });

            // Builds a sale from every cart line's details and saves it through the data service
            // in Offline mode. The payload "credit" records the calculator amount as credit; any
            // other payload records it as cash.
            Messenger.Default.Register<string>(this, PrileRel.Client.Message.Events.DoTransaction, async type =>
            {

                string currentTimestamp = PrileRel.Utils.Extensions.ConvertToUnixTimestamp(DateTime.UtcNow).ToString();
                // The ID joins the Unix timestamp, station ID, employee ID and station ID again.
                // For example, timestamp 100, station 4 and employee 12 give "1004124". The same
                // value is used as the sale's Name.
                string transactionID = string.Format("{0}{1}{2}{3}", currentTimestamp, AppSettings.STATION_ID,
                                                                AppSettings.EMPLOYEE_ID, AppSettings.STATION_ID);
                ProductSaleModel productSale = new ProductSaleModel();
                productSale.Details = new List<ProductSaleDetailModel>();
                List<CartModel> cartList = new List<CartModel>();
                foreach (var item in _cartViewModel.CartData)
                {
                    productSale.Details.AddRange(item.ProductSaleDetails);
                }
                foreach (var item in productSale.Details)
                {
                    // Every detail gets the same timestamp as the sale, so a sale and its lines
                    // share one DateAdded.
                    item.DateAdded = Convert.ToInt32(currentTimestamp);
                }
                if (type == "credit")
                {
                    productSale.CreditRendered = _calculatorViewModel.BalanceDisplayBox;
                }
                else
                {
                    productSale.CashRendered = _calculatorViewModel.BalanceDisplayBox;
                }

                // The amount entered must cover the cart total. For example, a total of 30 with 25
                // entered is rejected, and the cart and calculator are left as they were.
                if (Math.Abs(productSale.Details.Sum(x => x.Price)) > _calculatorViewModel.BalanceDisplayBox)
                {
                    DialogCordinator.ShowModalMessageExternal(this, "Amount entered is less than the cart total.", "");
                    return;
                }
                // Starts background syncing once the sale has passed the check. StartTimer has no
                // effect if the timer is already running.
                StartTimer();

                // The change is the absolute difference between the total and what was rendered.
                // For example, a total of 30 paid with 50 in cash gives a change of 20.
                productSale.ChangeAmount = Math.Abs(productSale.Details.Sum(x => x.Price) - productSale.CreditRendered - productSale.CashRendered);
                productSale.Date = Convert.ToInt32(currentTimestamp);
                productSale.TransactionType = "onsite";
                // An empty session value becomes 0. A non-numeric value makes Convert.ToInt32
                // throw.
                productSale.CashinID = string.IsNullOrEmpty(AppSettings.CASHIN_ID) ? 0 : Convert.ToInt32(AppSettings.CASHIN_ID);
                productSale.EmployeeID = string.IsNullOrEmpty(AppSettings.EMPLOYEE_ID) ? 0 : Convert.ToInt32(AppSettings.EMPLOYEE_ID);
                productSale.StationID = string.IsNullOrEmpty(AppSettings.STATION_ID) ? 0 : Convert.ToInt32(AppSettings.STATION_ID);
                productSale.TransactionID = transactionID;
                productSale.Name = transactionID;
                _dataService.DoLocalTransaction(async (result, err) =>
                {
                    if (err == null)
                    {
                        if (result != null)
                        {
                            if (result == null)
                            {
                                DialogCordinator.ShowModalMessageExternal(this, "Error Occured", "Please check your internet connection.");
                            }
                            else
                            {                               
                                // After a successful save the cart is emptied and the calculator
                                // shows the change due, or 0 with "Total Due" when there is no
                                // change.
                                _cartViewModel.CartData = new ObservableCollection<CartModel>();
                                _cartTotalViewModel.CartTotalCollection = new ObservableCollection<CartTotalModel>();
                                var newChangeAmount = result.ChangeAmount;
                                if (newChangeAmount > 0)
                                {
                                    _calculatorViewModel.BalanceDisplayBox = newChangeAmount;
                                    CheckoutStatus = "Change Due :";
                                }
                                else
                                {
                                    _calculatorViewModel.BalanceDisplayBox = 0;
                                    CheckoutStatus = "Total Due :";
                                }

                                _calculatorViewModel.KeyPressed = false;

                                // A count of 0 or below is replaced by the sale's QTY, and a
                                // positive count is added to. For example, 5 plus a QTY of 3 gives
                                // 8, and 0 with a QTY of 3 gives 3. The results are copied to
                                // AppSettings so other views see the same counts.
                                if (Thiscashier > 0)
                                {
                                    Thiscashier = Thiscashier + Convert.ToInt32(result.QTY);
                                }
                                else
                                {
                                    Thiscashier = Convert.ToInt32(result.QTY);
                                }

                                if (Allcashier > 0)
                                {
                                    Allcashier = Allcashier + Convert.ToInt32(result.QTY);
                                }
                                else
                                {
                                    Allcashier = Convert.ToInt32(result.QTY);
                                }

                                AppSettings.Allcashier = Allcashier;
                                AppSettings.Thiscashier = Thiscashier;
                                // The saved sale returned by the service, not the one built here,
                                // is passed on to receipt generation.
                                Messenger.Default.Send<ProductSaleModel>(result, PrileRel.Client.Message.Events.GenerateReceipt);
                            }
                        }
                    }
                }, PrileRel.Utils.Mode.Offline, productSale);
            });

            // Replaces the cart and totals with new empty collections, the same reset used after
            // checkout and logout.
            Messenger.Default.Register<string>(this, PrileRel.Client.Message.Events.EmptyCart, type =>
            {
                _cartViewModel.CartData = new ObservableCollection<CartModel>();
                _cartTotalViewModel.CartTotalCollection = new ObservableCollection<CartTotalModel>();
            });

        }

        #endregion
    }
}
