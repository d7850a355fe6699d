/*
 * Keypad and payment-button view model. It shows an amount that is either the cart total, received
 * through the UpdateTotal message, or a number being typed digit by digit. KeyPressed decides
 * whether the next digit starts a new entry or appends to the current one, and both the cart
 * (through CalculatorKeyPressed) and the clear button set it back to false. The payment,
 * transactions and settings buttons do no work here; they forward the button's string through
 * Messenger tokens for other view models to handle.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using PrileRel.Client.Message;
using PrileRel.Model;
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace PrileRel.Client.ViewModel
{
    public class CalculatorViewModel : BaseViewModel
    {

        #region "Commands"
        private RelayCommand<string> signButtonPressCommand;
        private RelayCommand<string> creditButtonPressCommand;
        private RelayCommand<string> cashButtonPressCommand;
        private RelayCommand<string> exactButtonPressCommand;
        private RelayCommand<string>  clearButtonPressCommand;
        private RelayCommand<string> digitButtonPressCommand;
        private RelayCommand<string> drawerButtonPressCommand;
        private RelayCommand<string> settingButtonPressCommand;
        private RelayCommand<string> transactionsButtonPressCommand;
        #endregion
        /// <summary>
        /// False means the display holds a total or zero, so the next digit press clears it before
        /// appending.
        /// </summary>
        public bool KeyPressed { get; set; }


        public ICommand SignButtonPressCommand
        {
            get { return signButtonPressCommand; }
            set { signButtonPressCommand = value as RelayCommand<string>; }
        }

        public ICommand CreditButtonPressCommand
        {
            get { return creditButtonPressCommand; }
            set { creditButtonPressCommand = value as RelayCommand<string>; }
        }

        public ICommand CashButtonPressCommand
        {
            get { return cashButtonPressCommand; }
            set { cashButtonPressCommand = value as RelayCommand<string>; }
        }

        public ICommand ExactButtonPressCommand
        {
            get { return exactButtonPressCommand; }
            set { exactButtonPressCommand = value as RelayCommand<string>; }
        }

        public ICommand ClearButtonPressCommand
        {
            get { return clearButtonPressCommand; }
            set { clearButtonPressCommand = value as RelayCommand<string>; }
        }

        public ICommand DigitButtonPressCommand
        {
            get { return digitButtonPressCommand; }
            set { digitButtonPressCommand = value as RelayCommand<string>; }
        }

        public ICommand DrawerButtonPressCommand
        {
            get { return drawerButtonPressCommand; }
            set { drawerButtonPressCommand = value as RelayCommand<string>; }
        }

        public ICommand SettingButtonPressCommand
        {
            get { return settingButtonPressCommand; }
            set { settingButtonPressCommand = value as RelayCommand<string>; }
        }

        public ICommand TransactionsButtonPressCommand
        {
            get { return transactionsButtonPressCommand; }
            set { transactionsButtonPressCommand = value as RelayCommand<string>; }
        }


        public CalculatorViewModel()
        {
            // Registering with a token means only messages sent under Events.UpdateTotal reach
            // this handler; the display then shows the cart total.
            Messenger.Default.Register<CartTotalModel>(this, Events.UpdateTotal, total =>
            {
                BalanceDisplayBox = total.TotalPrice;
            });

            // CartViewModel sends false here after each add, so typing after a product is added
            // starts a fresh amount.
            Messenger.Default.Register<Boolean>(this, Events.CalculatorKeyPressed, keyPressed =>
            {
                KeyPressed = keyPressed;
            });

            signButtonPressCommand = new RelayCommand<string>(SignButtonPress, CanSignButtonPress);
            creditButtonPressCommand = new RelayCommand<string>(CreditButtonPress, CanCreditButtonPress);
            cashButtonPressCommand = new RelayCommand<string>(CashButtonPress, CanCashButtonPress);
            exactButtonPressCommand = new RelayCommand<string>(ExactButtonPress, CanExactButtonPress);
            clearButtonPressCommand = new RelayCommand<string>(ClearButtonPress, CanClearButtonPress);
            digitButtonPressCommand = new RelayCommand<string>(DigitButtonPress, CanDigitButtonPress);
            drawerButtonPressCommand = new RelayCommand<string>(DrawerButtonPress, CanDrawerButtonPress);
            settingButtonPressCommand = new RelayCommand<string>(SettingButtonPress, CanSettingButtonPress);
            transactionsButtonPressCommand = new RelayCommand<string>(TransactionButtonPress, CanTransactionButtonPress);

            // This replaces the command assigned above, so SettingButtonPressCommand runs
            // SettingsButtonPress, which sends ShowSettingsView.
            settingButtonPressCommand = new RelayCommand<string>(SettingsButtonPress, CanShowSettingsViewButtonPress);

        }


        private decimal _balanceDisplayBox;
        public decimal BalanceDisplayBox
        {
            get { return _balanceDisplayBox; }
            set
            {
                _balanceDisplayBox = value;
                RaisePropertyChanged("BalanceDisplayBox");
            }
        }

        private static bool CanSignButtonPress(string button)
        {
            return true;
        }


        public void SignButtonPress(string button)
        {
         
        }

        private static bool CanCreditButtonPress(string button)
        {
            return true;
        }


        /// <summary>
        /// The credit, cash and exact handlers all send the pressed button's string under
        /// DoTransaction, leaving the receiver to tell them apart.
        /// </summary>
        public void CreditButtonPress(string button)
        {
            Messenger.Default.Send<string>(button, Events.DoTransaction);
        }

        private static bool CanCashButtonPress(string button)
        {
            return true;
        }


        public void CashButtonPress(string button)
        {
            Messenger.Default.Send<string>(button, Events.DoTransaction);
        }

        private static bool CanExactButtonPress(string button)
        {
            return true;
        }


        public void ExactButtonPress(string button)
        {
           Messenger.Default.Send<string>(button, Events.DoTransaction);
        }

        private static bool CanClearButtonPress(string button)
        {
            return true;
        }


        public void ClearButtonPress(string button)
        {
            try
            {            
                // Both branches zero the display, but only "cl" also broadcasts EmptyCart so the
                // cart can be emptied; any other value clears only the amount.
                if (button == "cl")
                {
                    BalanceDisplayBox = 0.00M;
                    Messenger.Default.Send(button, Events.EmptyCart);                   
                }
                else
                {
                    BalanceDisplayBox = 0.00M;                 
                }

                // The checkout text and entry mode reset too, so the next digit starts a new
                // amount.
                BaseViewModel.CheckoutStatus = "Total Due : ";
                KeyPressed = false;
               
            }
            catch (Exception ex)
            {
                // An exception from these steps is shown in a message box instead of propagating
                // out of the command.
                MessageBox.Show(ex.Message);
            }
        }



        private static bool CanDigitButtonPress(string button)
        {
            return true;
        }


        public void DigitButtonPress(string button)
        {
            // Starting a new entry zeroes the display first, so the first digit replaces a shown
            // total rather than extending it.
            if (!KeyPressed)
            {
                BalanceDisplayBox = 0.00M;
                KeyPressed = true;
            }

            // Amounts are entered as cents: each digit shifts the value one place left and adds
            // itself at the hundredths position; "00" shifts two places and adds zero. The button
            // must be a numeric string for Convert.ToDecimal.
            decimal div = (button == "00" ? 100 : 10);
            // Example from 0.00: "1" gives 0*10+0.01 = 0.01, "2" gives 0.1+0.02 = 0.12, "00" gives
            // 12.00, and "5" gives 120+0.05 = 120.05.
            decimal value = BalanceDisplayBox * div + Convert.ToDecimal(button) / 100;

            // A press that would push the amount above 99999999 is dropped, and the display keeps
            // its previous value.
            if (value > 99999999)
                return;

            BalanceDisplayBox = value;
        }


        private static bool CanDrawerButtonPress(string button)
        {
            return true;
        }


        public void DrawerButtonPress(string button)
        {
            // This sends a fixed byte sequence as a raw string to the printer named by
            // AppSettings.DRAWER_NAME.
            RawPrinterHelper.SendStringToPrinter(AppSettings.DRAWER_NAME, Encoding.ASCII.GetString(new byte[] { 27, 112, 48, 55, 121 }));
        }


        private static bool CanSettingButtonPress(string button)
        {
            return true;
        }


        public void SettingButtonPress(string button)
        {
           
        }


        private static bool CanTransactionButtonPress(string button)
        {
            return true;
        }


        public void TransactionButtonPress(string button)
        {
            // Sends the button string under ShowTransactions for the transactions view to handle.
            Messenger.Default.Send<string>(button, Events.ShowTransactions);
        }

    
        private static bool CanShowSettingsViewButtonPress(string button)
        {
            return true;
        }


        public void SettingsButtonPress(string button)
        {
            Messenger.Default.Send(button, Events.ShowSettingsView);
        }
    }
}
