/*
 * Maps a product category to the SQLite table categories and to JSON. Its boolean flags are read
 * and written through BoolConverter.
 */
using Newtonsoft.Json;
using PrileRel.Helpers;
using SQLite;
using System;
using System.Collections.Generic;

namespace PrileRel.Model
{
    [Table("categories")]
    public class CategoryModel
    {
        [JsonProperty("local_key")]
        [PrimaryKey, AutoIncrement, Column("local_key")]
        public int LocalKey { get; set; }

        [Column("remote_key"), JsonProperty("id")]
        public int RemoteKey { get; set; }

        [Column("name"), JsonProperty("name")]
        public string Name { get; set; }

        [Column("age_verification"), JsonProperty("age_verification"), JsonConverter(typeof(BoolConverter))]
        public bool AgeVerification { get; set; }

        [Column("meal_waste"), JsonProperty("meal_waste"), JsonConverter(typeof(BoolConverter))]
        public bool MealWaste { get; set; }

        /// <summary>
        /// Marked Ignore, so this nested products list comes only from JSON. It is not stored in
        /// the categories table and is not filled by a load from SQLite.
        /// </summary>
        [JsonProperty("products"), Ignore]
        public List<ProductModel> Products { get; set; }

        [Column("published"), JsonProperty("published"), JsonConverter(typeof(BoolConverter))]
        public bool Published { get; set; }

        [Column("synced_at"), JsonProperty("synced_at")]
        public DateTime? Synced_At { get; set; }

    }
}
