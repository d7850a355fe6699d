/*
 * Maps one sold item to the SQLite table product_sale_details and to JSON. Its product is resolved
 * from the in-memory list AppSettings.PRODUCTS by matching ProductID against each product's
 * RemoteKey.
 */
using Newtonsoft.Json;
using PrileRel.Helpers;
using SQLite;
using System;
using System.Linq;

namespace PrileRel.Model
{
    [Table("product_sale_details")]
    public class ProductSaleDetailModel
    {
        [JsonProperty("local_key")]
        [PrimaryKey, AutoIncrement, Column("local_key")]
        public int LocalKey { get; set; }

        [Column("remote_key"), JsonProperty("id")]
        public int RemoteKey { get; set; }

        /// <summary>
        /// Both the name and the code number are unique, so inserting a second row with either
        /// value already present fails with an SQLite constraint error.
        /// </summary>
        [Unique, Column("name"), JsonProperty("name")]
        public string Name { get; set; }

        [Unique, Column("code_number"), JsonProperty("code_number")]
        public long CodeNumber { get; set; }

        [Column("refunded"), JsonProperty("refunded"), JsonConverter(typeof(BoolConverter))]
        public bool Refunded { get; set; }

        [Column("refund_date"), JsonProperty("refund_date")]
        public int Refund_Date { get; set; }

        [Column("date_added"), JsonProperty("date_added")]
        public int DateAdded { get; set; }

        [Column("notes"), JsonProperty("notes")]
        public string Notes { get; set; }

        [Column("product_sale_id"), JsonProperty("product_sale_id")]
        public int ProductSaleID { get; set; }

        [Column("category_id"), JsonProperty("category_id")]
        public int CategoryID { get; set; }

        [Column("product_id"), JsonProperty("product_id")]
        public int ProductID { get; set; }

        [Column("station_id"), JsonProperty("station_id")]
        public int StationID { get; set; }

        [Column("employee_id"), JsonProperty("employee_id")]
        public int EmployeeID { get; set; }

        [Column("price "), JsonProperty("price")]
        public decimal Price { get; set; }

        private string _ProductName = "";
        /// <summary>
        /// Ignore means the name is not stored, so a row loaded from SQLite starts with an empty
        /// name and takes it from the product list on first read.
        /// </summary>
        [JsonProperty("product_name"), Ignore]
        public string ProductName {
            get
            {
                // The search runs only when no name is cached and the list holds products. For
                // ProductID 7 and a product with RemoteKey 7 named Soda, the first read caches
                // Soda and later reads skip the search. If nothing matches, the name stays empty
                // and the search repeats on every read.
                if (string.IsNullOrEmpty(_ProductName) && AppSettings.PRODUCTS.Count > 0)
                {
                    ProductModel product = AppSettings.PRODUCTS.Where(s => s.RemoteKey == this.ProductID).FirstOrDefault();
                    if (product != null)
                    {
                        this._ProductName = product.Name;
                    }
                }
                return _ProductName;
            }
            set
            {
                _ProductName = value;
            } 
        }


        [Column("synced_at"), JsonProperty("synced_at")]
        public DateTime? SyncedAt { get; set; }

        [Ignore]
        public  ProductModel Product
        {
            get
            {
                // Nothing is cached here: each read scans the product list again and returns null
                // when no RemoteKey matches.
                return AppSettings.PRODUCTS.Where(s => s.RemoteKey == this.ProductID).FirstOrDefault();
            }
        }

    }
}
