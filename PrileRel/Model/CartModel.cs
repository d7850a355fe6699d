/*
 * Holds one cart line in memory rather than in an SQLite table: a product, its quantity and price,
 * and the sale-detail records for that line. Only Quantity and Price call OnPropertyChanged from
 * BaseModel when they are set.
 */
using System.Collections.Generic;

namespace PrileRel.Model
{
    public class CartModel : BaseModel
    {

        public int Id
        {
            get;
            set;
        }

        public string ProductName
        {
            get;
            set;
        }

        public int ProductID
        {
            get;
            set;
        }

        private int _quantity;
        public int Quantity
        {
            get
            {
                return _quantity;
            }
            set
            {

                // The value is stored before OnPropertyChanged runs, so a handler that reads
                // Quantity sees the new value. Zero or negative values are kept as given.
                _quantity = value;
                OnPropertyChanged("Quantity");
            }
        }

        private decimal _price;
        public decimal Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
                OnPropertyChanged("Price");
            }
        }

        private ProductModel _Product;
        public ProductModel Product
        {
            get
            {
                return _Product;
            }
            set
            {
                _Product = value;
            }
        }
        /// <summary>
        /// Starts as an empty list, so items can be added without a null check. The setter can
        /// still replace it with any list, null included.
        /// </summary>
        private List<ProductSaleDetailModel> _productSaleDetails = new List<ProductSaleDetailModel>();
        public List<ProductSaleDetailModel> ProductSaleDetails {
            get { return _productSaleDetails; }
            set { _productSaleDetails = value; }
        }

    }
}
