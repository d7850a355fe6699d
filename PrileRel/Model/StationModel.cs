/*
 * Maps a station, which is just a name, to the SQLite table stations and to JSON.
 */
using Newtonsoft.Json;
using PrileRel.Helpers;
using SQLite;
using System;


namespace PrileRel.Model
{
    [Table("stations")]
    public class StationModel
    {
        [JsonProperty("local_key")]
        [PrimaryKey, AutoIncrement, Column("local_key")]
        public int LocalKey { get; set; }

        /// <summary>
        /// The server id arrives as JSON id and is stored as remote_key, apart from local_key.
        /// </summary>
        [Column("remote_key"), JsonProperty("id")]
        public int RemoteKey { get; set; }

        [Column("name"), JsonProperty("name")]
        public string Name { get; set; }

        [Column("synced_at"), JsonProperty("synced_at")]
        public DateTime? SyncedAt { get; set; }
    }
}
