/*
 * Holds the cart lines and keeps them in step with product adds and single-unit removals. Each
 * AddToCart message either increments the line whose ProductID matches the product's RemoteKey or
 * adds a new line, and records one sale detail per unit. After any change, the total is recomputed
 * over all lines and broadcast as UpdateTotal. An add also tells the calculator to start a fresh
 * entry.
 */
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using PrileRel.Client.Message;
using PrileRel.Model;
using System.Collections.ObjectModel;
using System;

namespace PrileRel.Client.ViewModel
{
    public class CartViewModel : BaseViewModel
    {

        private ObservableCollection<CartModel> _cartData;

        public ObservableCollection<CartModel> CartData
        {
            get { return _cartData; }
            set
            {
                _cartData = value;
                RaisePropertyChanged("CartData");
            }
        }

        private RelayCommand<CartModel> rowButtonPressCommand;

        public ICommand RowButtonPressCommand
        {
            get { return rowButtonPressCommand; }
            set { rowButtonPressCommand = value as RelayCommand<CartModel>; }
        }

        public CartViewModel()
        {
            rowButtonPressCommand = new RelayCommand<CartModel>(RowButtonPress, CanRowButtonPress);
            CartData = new ObservableCollection<CartModel>();
            CartDataLoads();
        }

        public void CartDataLoads()
        {
            Messenger.Default.Register<ProductModel>(this, Events.AddToCart, ticket =>
            {
                // Lines are keyed by the product's RemoteKey, so repeat adds of the same product
                // merge into one line.
                var match = _cartData.FirstOrDefault(s => s.ProductID == ticket.RemoteKey);

                if (match != null)
                {
                    // Price holds the line total, not the unit price: two adds at 2.50 give
                    // Quantity 2 and Price 5.00.
                    match.Quantity += 1;
                    match.Price += ticket.Price;
                    // The line keeps the most recently added product object and name.
                    match.Product = ticket;
                    match.ProductName = ticket.Name;
                    // Each unit gets one detail entry, so the detail count tracks Quantity;
                    // RowButtonPress relies on this when it drops the last entry.
                    match.ProductSaleDetails.Add(new ProductSaleDetailModel
                    {
                        CategoryID = ticket.CategoryID,
                        EmployeeID = Convert.ToInt32(AppSettings.EMPLOYEE_ID),
                        ProductID = ticket.RemoteKey,
                        Price = ticket.Price
                    });

                    // The total is summed over every line, not adjusted by the added price, so it
                    // always matches the line prices.
                    var sum = _cartData.Sum(x => x.Price);
                    var totalPrice = new CartTotalModel()
                    {
                        TotalPrice = sum
                    };

                    Messenger.Default.Send(totalPrice, Events.UpdateTotal);
                }
                else
                {
                    var newTicket = new CartModel
                    {
                        ProductID = ticket.RemoteKey,
                        Quantity = 1,
                        ProductName = ticket.Name,
                        Price = ticket.Price,
                        Product = ticket
                    };

                    newTicket.ProductSaleDetails.Add(new ProductSaleDetailModel
                    {
                        CategoryID = ticket.CategoryID,
                        EmployeeID = Convert.ToInt32(AppSettings.EMPLOYEE_ID),
                        ProductID = ticket.RemoteKey,
                        Price = ticket.Price
                    });

                    _cartData.Add(newTicket);

                    var sum = _cartData.Sum(x => x.Price);
                    var totalPrice = new CartTotalModel()
                    {
                        TotalPrice = sum
                    };

                    Messenger.Default.Send(totalPrice, Events.UpdateTotal);

                }

                // Sent after UpdateTotal has put the total in the display, so the calculator's
                // next digit replaces that total instead of appending to it.
                Messenger.Default.Send(false, Events.CalculatorKeyPressed);

            });
        }





        private static bool CanRowButtonPress(CartModel selectedRow)
        {
            return true;
        }


        /// <summary>
        /// Each call removes one unit from the line; a null row does nothing.
        /// </summary>
        public void RowButtonPress(CartModel selectedRow)
        {
            if (selectedRow != null)
            {

                // The unit price is derived from the line total: Price 7.50 with Quantity 3 gives
                // 2.50, leaving 5.00 and Quantity 2. A line is removed when it reaches zero, so
                // Quantity is at least 1 here.
                var subTotal = selectedRow.Price / selectedRow.Quantity;

                selectedRow.Price -= subTotal;

                selectedRow.Quantity -= 1;

                // The newest detail entry is dropped so the detail count stays equal to Quantity.
                selectedRow.ProductSaleDetails.RemoveAt(selectedRow.ProductSaleDetails.Count() - 1);
             

                // The total is sent before the line is removed; a line going from 1 to 0 has Price
                // minus Price/1, which is 0, so the sum is the same either way.
                var sum = CartData.Sum(x => x.Price);
                var totalPrice = new CartTotalModel()
                {
                    TotalPrice = sum
                };

                Messenger.Default.Send(totalPrice, Events.UpdateTotal);

                // The line stays in the grid while units remain and is removed only when its last
                // unit is taken off.
                if (selectedRow.Quantity == 0 )
                {
                    CartData.Remove(selectedRow);
                }
            }
        }
    }
}
