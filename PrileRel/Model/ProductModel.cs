/*
 * Maps a sellable product to the SQLite table products and to JSON. ProductSaleDetailModel finds
 * products by comparing its ProductID with RemoteKey, so the server id, not LocalKey, is the key
 * that sale records point at.
 */
using Newtonsoft.Json;
using PrileRel.Helpers;
using SQLite;
using System;

namespace PrileRel.Model
{
    [Table("products")]
    public class ProductModel
    {
        [JsonProperty("local_key")]
        [PrimaryKey, AutoIncrement, Column("local_key")]
        public int LocalKey { get; set; }

        [Column("remote_key"), JsonProperty("id")]
        public int RemoteKey { get; set; }

        [Column("name"), JsonProperty("name")]
        public string Name { get; set; }

        [Column("description_short"), JsonProperty("description_short")]
        public string DescriptionShort { get; set; }

        [Column("description"), JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Decimal, so money values keep exact cents with no binary rounding.
        /// </summary>
        [Column("price"), JsonProperty("price")]
        public decimal Price { get; set; }

        /// <summary>
        /// An integer rather than a DateTime, so the number is stored exactly as received.
        /// </summary>
        [Column("date_added"), JsonProperty("date_added")]
        public int DateAdded { get; set; }

        /// <summary>
        /// The start and end times are plain strings; nothing here parses or compares them.
        /// </summary>
        [Column("start_time"), JsonProperty("start_time")]
        public string StartTime { get; set; }

        [Column("end_time"), JsonProperty("end_time")]
        public string EndTime { get; set; }

        [Column("quantity"), JsonProperty("quantity")]
        public int Quantity { get; set; }

        [Column("tangible"), JsonProperty("tangible"), JsonConverter(typeof(BoolConverter))]
        public bool Tangible { get; set; }

        [Column("prevent_oversell"), JsonProperty("prevent_oversell"), JsonConverter(typeof(BoolConverter))]
        public bool PreventOversell { get; set; }

        [Column("age_verification"), JsonProperty("age_verification"), JsonConverter(typeof(BoolConverter))]
        public bool AgeVerification { get; set; }

        [Column("meal_waste"), JsonProperty("meal_waste"), JsonConverter(typeof(BoolConverter))]
        public bool MealWaste { get; set; }

        [Column("image_url"), JsonProperty("image_url")]
        public string ImageURL { get; set; }

        /// <summary>
        /// Ignore keeps the category name out of the table, so it is filled only from JSON and not
        /// by a load from SQLite.
        /// </summary>
        [JsonProperty("category_name"), Ignore]
        public string CategoryName  { get; set; }

        /// <summary>
        /// A byte, unlike the BoolConverter-backed Published flag on CategoryModel, so it takes the
        /// raw number given.
        /// </summary>
        [Column("published"), JsonProperty("published")]
        public byte Published { get; set; }

        [Column("category_id"), JsonProperty("category_id")]
        public int CategoryID { get; set; }

        [Column("synced_at"), JsonProperty("synced_at")]
        public DateTime? SyncedAt { get; set; }

       
    }
}
