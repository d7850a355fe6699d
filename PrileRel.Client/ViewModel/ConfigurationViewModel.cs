/*
 * Backs the configuration screen. It loads the application's printer list from the data service,
 * along with the names of the printers installed on the machine. It saves the edited printer list
 * back, and it asks for confirmation before requesting a manual refund of a sale detail row. Each
 * button is an ICommand wrapping a RelayCommand built in the constructor, and every can-execute
 * check returns true, so the commands are always enabled. Service calls report back through
 * callbacks: errors appear as dialogs via DialogCordinator, while a successful load or save
 * updates the bound collections or AppSettings.PRINTERS.
 */
using GalaSoft.MvvmLight.Command;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrileRel.Model;
using PrileRel.Service;
using PrileRel.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using PrileRel.Client.Message;

namespace PrileRel.Client.ViewModel
{
    public class ConfigurationViewModel : BaseViewModel
    {
        private IDataService _dataService;
        private ObservableCollection<PrinterModel> _Printers;
        private ObservableCollection<string> _SystemPrinters;
        private string _SystemPrinter;
        private PrinterModel _printer;
        private string _report;
        private RelayCommand<Window> _closeButtonPressCommand;
        private RelayCommand<string> _refundButtonPressCommand;
        private RelayCommand<ProductSaleDetailModel> _refundButtonGridPressCommand;
        private RelayCommand<string> _printButtonPressCommand;
        private RelayCommand<ProductSaleModel> _rowButtonPressCommand;

        public static ProgressDialogController controller;

        public ObservableCollection<PrinterModel> Printers
        {
            get
            {
                return _Printers;
            }
            set
            {
                _Printers = value;
                RaisePropertyChanged("Printers");
            }
        }

        public ObservableCollection<String> SystemPrinters
        {
            get
            {
                return _SystemPrinters;
            }
            set
            {
                _SystemPrinters = value;
                RaisePropertyChanged("SystemPrinters");
            }
        }

        public string SystemPrinter
        {
            get
            {
                return _SystemPrinter;
            }
            set
            {
                _SystemPrinter = value;
                RaisePropertyChanged("SystemPrinter");
            }
        }

        public PrinterModel Printer
        {
            get
            {
                return _printer;
            }
            set
            {
                _printer = value;
                RaisePropertyChanged("Printer");
            }
        }

        public string Report
        {
            get
            {
                return _report;
            }
            set
            {
                _report = value;
                RaisePropertyChanged("Report");
            }
        }

        /// <summary>
        /// The setter casts with as, so assigning an ICommand that is not a RelayCommand of Window
        /// stores null and leaves the button with no command; the other command properties behave
        /// the same way for their own types.
        /// </summary>
        public System.Windows.Input.ICommand CloseButtonPressCommand
        {
            get
            {
                return _closeButtonPressCommand;
            }
            set
            {
                _closeButtonPressCommand = value as RelayCommand<Window>;
            }
        }

        public System.Windows.Input.ICommand RefundButtonPressCommand
        {
            get
            {
                return _refundButtonPressCommand;
            }
            set
            {
                _refundButtonPressCommand = value as RelayCommand<string>;
            }
        }

        public System.Windows.Input.ICommand RefundButtonGridPressCommand
        {
            get
            {
                return _refundButtonGridPressCommand;
            }
            set
            {
                _refundButtonGridPressCommand = value as RelayCommand<ProductSaleDetailModel>;
            }
        }

        public System.Windows.Input.ICommand PrintButtonPressCommand
        {
            get
            {
                return _printButtonPressCommand;
            }
            set
            {
                _printButtonPressCommand = value as RelayCommand<string>;
            }
        }

        public System.Windows.Input.ICommand RowButtonPressCommand
        {
            get
            {
                return _rowButtonPressCommand;
            }
            set
            {
                _rowButtonPressCommand = value as RelayCommand<ProductSaleModel>;
            }
        }

        /// <summary>
        /// Printers starts as an empty collection so bindings have something to show before
        /// LoadPrinters runs; SystemPrinters and both selections stay null until then.
        /// </summary>
        public ConfigurationViewModel(IDataService dataService)
        {
            _dataService = dataService;
            _Printers = new ObservableCollection<PrinterModel>();
            _printButtonPressCommand = new RelayCommand<string>(PrintButtonPress, CanPrintButtonPress);
            _refundButtonPressCommand = new RelayCommand<string>(RefundButtonPress, CanRefundButtonPress);
            _closeButtonPressCommand = new RelayCommand<Window>(CloseButtonPress, CanCloseButtonPress);
            _rowButtonPressCommand = new RelayCommand<ProductSaleModel>(RowButtonPress, CanRowButtonPress);
            _refundButtonGridPressCommand = new RelayCommand<ProductSaleDetailModel>(RefundButtonGridPress, CanRefundButtonGridPress);
        }

        /// <summary>
        /// Builds the entries for the system-printer picker. A single-space entry comes first, then
        /// each name from PrinterSettings.InstalledPrinters, so a machine with two installed
        /// printers yields three entries.
        /// </summary>
        List<string> GetPrinterNames()
        {
            var printers = new List<string>
            {
                " "
            };

            foreach (String printerName in PrinterSettings.InstalledPrinters)
            {
                printers.Add(printerName);
            }

            return printers;
        }

        /// <summary>
        /// Must be called to fill the screen, because the constructor loads nothing; all the work
        /// happens in the callback passed to GetPrintersAsync.
        /// </summary>
        public void LoadPrinters()
        {
            _dataService.GetPrintersAsync(async (result, err) =>
            {
                if (err == null)
                {
                    Printers = new ObservableCollection<PrinterModel>(result);
                   
                    // Selects the first printer, or null when the service returned an empty list.
                    Printer = Printers.FirstOrDefault();
                    var systemPrinters = GetPrinterNames();
                    if (systemPrinters.Count > 0)
                    {
                        SystemPrinters = new ObservableCollection<String>(systemPrinters);
                        // Index 0 is the single-space entry from GetPrinterNames, so the initial
                        // system-printer selection is blank rather than a real printer.
                        SystemPrinter = systemPrinters[0];
                    }
                    else
                    {
                        SystemPrinters = new ObservableCollection<String>();
                        SystemPrinter = "";
                    }
                }
                else
                {
                    // On failure the screen falls back to the printers last saved in
                    // AppSettings.PRINTERS, and the selections keep their previous values.
                    Printers = new ObservableCollection<PrinterModel>(AppSettings.PRINTERS);
                    await DialogCordinator.ShowMessageAsync(this, "Unable to load the printers.", err.Message);
                }
            });
        }

        private bool CanRefundButtonGridPress(ProductSaleDetailModel arg)
        {
            return true;
        }

        /// <summary>
        /// Refunds one sale detail row only after the user answers Yes; any other result does
        /// nothing. The refund is sent with Mode.MANUAL, and only a failure is reported back to the
        /// user.
        /// </summary>
        private async void RefundButtonGridPress(ProductSaleDetailModel obj)
        {
            var dialogResult = await DialogCordinator.ShowMessageAsync(this, String.Empty, "Are you sure you want to refund ?", MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings
            {
                AffirmativeButtonText = "Yes",
                NegativeButtonText = "No"
            });

            if (dialogResult == MessageDialogResult.Affirmative)
            {
                _dataService.RefundAsync(
                async (result, err) =>
                {
                    if (err != null)
                    {
                        await DialogCordinator.ShowMessageAsync(this, "Unable to refund.", err.Message);
                    }
                }, Mode.MANUAL, obj);
            }
        }

        private bool CanRowButtonPress(ProductSaleModel arg)
        {
            return true;
        }

        private void RowButtonPress(ProductSaleModel obj)
        {

        }

        private bool CanCloseButtonPress(Window arg)
        {
            return true;
        }

        private void CloseButtonPress(Window obj)
        {
            // The view must pass the owning window as the command parameter, since it is closed
            // directly and a null parameter would throw here.
            obj.Close();
        }

        private bool CanRefundButtonPress(string arg)
        {
            return true;
        }

        /// <summary>
        /// Saves the current printer list through UpdatePrintersAsync.
        /// </summary>
        private async void RefundButtonPress(string obj)
        {
            // Copying into a plain list fixes which printers are sent and later stored in
            // AppSettings.PRINTERS as of the moment of the press; the PrinterModel items
            // themselves are the same objects as in Printers.
            List<PrinterModel> printers = new List<PrinterModel>();
            foreach (var p in Printers)
            {
                printers.Add(p);
            }
            _dataService.UpdatePrintersAsync(async (result, err) =>
            {
                if (err != null)
                {
                    await DialogCordinator.ShowMessageAsync(this, "Unable to save the printers.", err.Message);
                }
                else
                {
                    // Only after the service accepts the list does it become the fallback that
                    // LoadPrinters uses when loading fails.
                    AppSettings.PRINTERS = printers;
                }
            }, printers);
        }

        private bool CanPrintButtonPress(string arg)
        {
            return true;
        }

        private void PrintButtonPress(string obj)
        {

        }
    }
}
