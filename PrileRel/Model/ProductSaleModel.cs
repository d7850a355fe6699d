/*
 * Maps a product sale both to a local SQLite table and to a JSON payload, keeping a local
 * autoincrement key separate from the server's "id". Properties marked Ignore exist only in
 * memory: Details holds the line items, and TotalAmount and QTY are computed from the non-refunded
 * ones. Two wrapper classes give the shape of JSON bodies that carry a status along with either a
 * list of sales or a cashin record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using PrileRel.Utils;

namespace PrileRel.Model
{
    [SQLite.Table("product_sales")]

    public class ProductSaleModel
    {
        /// <summary>
        /// Assigned by SQLite on insert, so it differs from RemoteKey, which is read from and
        /// written to the JSON "id".
        /// </summary>
        [SQLite.PrimaryKey]
        [JsonProperty("local_key")]
        [SQLite.Column("local_key")]
        [SQLite.AutoIncrement]
        public int LocalKey { set; get; }

        [SQLite.Column("remote_key")]
        [JsonProperty("id")]
        public int RemoteKey { set; get; }

        [SQLite.Column("name")]
        [JsonProperty("name")]
        public string Name { set; get; }

        /// <summary>
        /// Holds a Unix timestamp that Time converts; zero or less is treated as no date.
        /// </summary>
        [SQLite.Column("date")]
        [JsonProperty("date")]
        public int Date { set; get; }

        [SQLite.Column("promo_code")]
        [JsonProperty("promo_code")]
        public string PromoCode { set; get; }

        [SQLite.Column("promo_discount")]
        [JsonProperty("promo_discount")]
        public decimal PromoDiscount { set; get; }

        [SQLite.Column("cash_rendered")]
        [JsonProperty("cash_rendered")]
        public decimal CashRendered { set; get; }

        [SQLite.Column("change_amount")]
        [JsonProperty("change_amount")]
        public decimal ChangeAmount { set; get; } = 0.00m;

        [SQLite.Column("credit_rendered")]
        [JsonProperty("credit_rendered")]
        public decimal CreditRendered { set; get; }

        [SQLite.Column("transaction_method")]
        [JsonProperty("transaction_method")]
        public string TransactionMethod { set; get; }

        [SQLite.Column("transaction_type")]
        [JsonProperty("transaction_type")]
        public string TransactionType { set; get; }

        [SQLite.Column("transaction_id")]
        [JsonProperty("transaction_id")]
        public string TransactionID { set; get; }

        [SQLite.Column("employee_meal")]
        [JsonProperty("employee_meal")]
        public int EmployeeMeal { set; get; }

        [SQLite.Column("employee_meal_id")]
        [JsonProperty("employee_meal_id")]
        public int EmployeeMealID { set; get; }

        [SQLite.Column("employee_meal_comments")]
        [JsonProperty("employee_meal_comments")]
        public string EmployeeMealComments { set; get; }

        [SQLite.Column("station_id")]
        [JsonProperty("station_id")]
        public int StationID { set; get; }

        [SQLite.Column("cashin_id")]
        [JsonProperty("cashin_id")]
        public int CashinID { set; get; }

        [SQLite.Column("employee_id")]
        [JsonProperty("employee_id")]
        public int EmployeeID { set; get; }

        /// <summary>
        /// Defaults to true and, unlike most columns, has no JsonProperty name.
        /// </summary>
        [SQLite.Column("is_active")]
        public bool IsActive { set; get; } = true;

        [SQLite.Column("synced_at")]
        [JsonProperty("synced_at")]
        public DateTime? SyncedAt { set; get; }

        /// <summary>
        /// Not stored in the table, so it must be filled before TotalAmount or QTY is read, since
        /// both getters enumerate it.
        /// </summary>
        [SQLite.Ignore]
        [JsonProperty("details")]
        public List<ProductSaleDetailModel> Details { set; get; }

        [SQLite.Ignore]
        public bool IsDeleted { set; get; }

        /// <summary>
        /// Sums Price over the non-refunded details; for example, prices 5 and 3 with the 3
        /// refunded give 5.
        /// </summary>
        [SQLite.Ignore]
        public decimal TotalAmount { get { return Details.Where(s => !s.Refunded).Sum(s => s.Price); } }

        /// <summary>
        /// Counts non-refunded detail lines rather than summing any per-line quantity, and returns
        /// that count as a decimal.
        /// </summary>
        [SQLite.Ignore]
        public decimal QTY
        {
            get
            {
                return Details.Where(s => !s.Refunded).Count();
            }
        }

        [SQLite.Ignore]
        public string Time
        {
            get
            {
                // When there is a date, it is converted to local time and formatted with the
                // current culture's default pattern.
                if (Date > 0)
                {
                    DateTime dt = Utils.Extensions.ConvertFromUnixTimestamp(Date);
                    dt = dt.ToLocalTime();
                    return dt.ToString();
                }
                else
                    return null;
            }
        }

        [SQLite.Ignore]
        public string Report { set; get; }
    }

    public class ProductSaleRootObject
    {
        public string status { get; set; }
        public List<ProductSaleModel> data { get; set; }
    }

    public class CashinRootObject
    {
        public string status { get; set; }
        public CashinModel cashin { get; set; }
        public int sales { get; set; }
        public int total_sales { get;  set; }
    }
}
