/*
 * Exposes the product catalogue as a grouped, bindable collection and turns product presses into
 * cart messages. Nothing is shown until a FetchEventTickets message arrives through the MVVM Light
 * messenger. The handler then wraps AppSettings.PRODUCTS in its default collection view, grouped
 * by CategoryName. A press on a product goes through TicketButtonPressCommand, which either
 * forwards the product as an AddToCart message or sends a ShowMessage text, depending on the
 * shared BaseViewModel.HasCashedIn flag.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using PrileRel.Client.ViewModel;
using PrileRel.Model;
using PrileRel.Service;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace PrileRel.Client.ViewModel
{
    public class ProductsViewModel : BaseViewModel
    {
        private RelayCommand<ProductModel> ticketButtonPressCommand;

        private IDataService dataService;

        /// <summary>
        /// Backing view for SomeCollection; it stays null until the first FetchEventTickets
        /// message, so bindings see no items before then.
        /// </summary>
        private ICollectionView _someCollection;

        public ICollectionView FirstCollectionViewSource { get; set; }

        public ICollectionView SomeCollection
        {
            get
            {
                return _someCollection;
            }
            set
            {
                _someCollection = value;
                RaisePropertyChanged("SomeCollection");
            }
        }

        private ProductModel _selectedProduct;

        public ProductModel SelectedProduct
        {
            get { return _selectedProduct; }
            set
            {
                _selectedProduct = value;
                RaisePropertyChanged("SelectedProduct");
            }
        }

        public ICommand TicketButtonPressCommand
        {
            get { return ticketButtonPressCommand; }
            // The cast uses as, so assigning any command that is not a RelayCommand<ProductModel>
            // stores null.
            set { ticketButtonPressCommand = value as RelayCommand<ProductModel>; }
        }

        /// <summary>
        /// Initializes a new instance of the ProductsViewModel class.
        /// </summary>
        public ProductsViewModel(IDataService _dataService)
        {
            this.dataService = _dataService;
            _someCollection = null;

            Messenger.Default.Register<string>(this, PrileRel.Client.Message.Events.FetchEventTickets, (param) =>
            {
                SomeCollection = CollectionViewSource.GetDefaultView(AppSettings.PRODUCTS);
                PropertyGroupDescription groupDescription = new PropertyGroupDescription("CategoryName");
                // GetDefaultView hands back the same view for the same source collection, so
                // clearing first keeps repeated fetches from stacking a second CategoryName
                // grouping on it.
                _someCollection.GroupDescriptions.Clear();
                _someCollection.GroupDescriptions.Add(groupDescription);
            });

            // No can-execute predicate is passed, so the command is always enabled and the cash-in
            // check happens inside TicketButtonPress.
            ticketButtonPressCommand = new RelayCommand<ProductModel>(TicketButtonPress);
        }

        private static bool CanTicketButtonPress(ProductModel selectedTicket)
        {
            return BaseViewModel.HasCashedIn;
        }

        public void TicketButtonPress(ProductModel selectedTicket)
        {
            // A null parameter sends nothing, neither the cart message nor the warning text.
            if (selectedTicket != null)
            {
                if (BaseViewModel.HasCashedIn)
                {
                    Messenger.Default.Send<ProductModel>(selectedTicket, PrileRel.Client.Message.Events.AddToCart);
                }
                else
                {
                    Messenger.Default.Send<string>("You are not cashed in.", PrileRel.Client.Message.Events.ShowMessage);
                }
            }
        }
    }
}
