/*
 * Keeps a collection of cart totals and updates it from UpdateTotal messages. A total whose id is
 * already present has its TotalPrice updated; a new id gets an entry added.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Messaging;
using PrileRel.Client.Message;
using PrileRel.Model;
using System.Linq;

namespace PrileRel.Client.ViewModel
{
    public class CartTotalViewModel : BaseViewModel
    {
        private ObservableCollection<CartTotalModel> _cartTotalCollection;

        public ObservableCollection<CartTotalModel> CartTotalCollection
        {
            get { return _cartTotalCollection; }
            set
            {
                _cartTotalCollection = value;
                RaisePropertyChanged("CartTotalCollection");
            }
        }

        public CartTotalViewModel()
        {
            _cartTotalCollection = new ObservableCollection<CartTotalModel>();
            loadCartTotal();
        }

        /// <summary>
        /// The registration stays in place after the call, so every later UpdateTotal message runs
        /// this update; calling the method again registers a second handler.
        /// </summary>
        public void loadCartTotal()
        {
            Messenger.Default.Register<CartTotalModel>(this, Events.UpdateTotal, total =>
            {
                var match = _cartTotalCollection.FirstOrDefault(s => s.id == total.id);
                if (match != null)
                {
                    // ObservableCollection reports only adds and removes, so a change made in
                    // place is shown only if CartTotalModel itself raises change notification.
                    match.TotalPrice = total.TotalPrice;
                }
                else
                {
                    // A new instance is stored instead of the message object, copying just id and
                    // TotalPrice.
                    _cartTotalCollection.Add(new CartTotalModel
                    {
                        id = total.id,
                        TotalPrice = total.TotalPrice
                    });
                }
            });
        }
    }
}
