/*
 * Maps a cash-in record both to the SQLite table cashins and to JSON, so the same object can be
 * read from the server and stored locally. LocalKey is the local auto-increment primary key, while
 * the server's id goes into RemoteKey.
 */
using Newtonsoft.Json;
using SQLite;
using System;


namespace PrileRel.Model
{
    [Table("cashins")]
    public class CashinModel
    {
        [JsonProperty("local_key")]
        [PrimaryKey, AutoIncrement, Column("local_key")]
        public int LocalKey { get; set; }

        /// <summary>
        /// JSON id is stored in remote_key, which keeps the server key apart from local_key.
        /// </summary>
        [Column("remote_key"), JsonProperty("id")]
        public int RemoteKey { get; set; }

        [Column("name"), JsonProperty("name")]
        public string Name { get; set; }

        [Column("date_in"), JsonProperty("date_in")]
        public string DateIn { get; set; }

        [Column("date_out"), JsonProperty("date_out")]
        public string DateOut { get; set; }

        [Column("amount_in"), JsonProperty("amount_in")]
        public decimal AmountIn { get; set; }

        [Column("amount_out"), JsonProperty("amount_out")]
        public decimal AmountOut { get; set; }

        [Column("claimed_tips"), JsonProperty("claimed_tips")]
        public decimal ClaimedTips { get; set; }

        [Column("cash_app"), JsonProperty("cash_app")]
        public string CashinApp { get; set; }

        [Column("station_id"), JsonProperty("station_id")]
        public int StationId { get; set; }

        [Column("employee_id"), JsonProperty("employee_id")]
        public int EmployeeId { get; set; }

        /// <summary>
        /// Nullable, so a row can have no sync time at all.
        /// </summary>
        [Column("synced_at"), JsonProperty("synced_at")]
        public DateTime? Synced_At { get; set; }
    }
}
