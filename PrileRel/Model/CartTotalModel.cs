/*
 * Holds a running cart total that calls OnPropertyChanged through BaseModel whenever it changes.
 */
namespace PrileRel.Model
{
    public class CartTotalModel : BaseModel
    {
        public int id
        {
            get;
            set;
        }


        /// <summary>
        /// Starts at zero, so an empty cart reads 0.00.
        /// </summary>
        private decimal _totalPrice = 0.00M;
        public decimal TotalPrice
        {
            get
            {
                return _totalPrice;
            }
            set
            {
                _totalPrice = value;
                OnPropertyChanged("TotalPrice");
            }
        }

    }
}
