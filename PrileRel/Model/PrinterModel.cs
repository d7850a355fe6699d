/*
 * Maps a receipt printer's settings to the SQLite table printers and to JSON: colour flags, font
 * size, a default-printer flag, and the header and footer text. Its yes/no fields are read through
 * BoolConverter.
 */
using Newtonsoft.Json;
using PrileRel.Helpers;
using SQLite;
using System;


namespace PrileRel.Model
{
    [Table("printers")]
    public class PrinterModel
    {
        [JsonProperty("local_key")]
        [PrimaryKey, AutoIncrement, Column("local_key")]
        public int LocalKey { get; set; }

        [Column("remote_key"), JsonProperty("id")]
        public int RemoteKey { get; set; }

        [Column("name"), JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// This property has a column but no JsonProperty, so Newtonsoft reads and writes it under
        /// the C# name PrinterName rather than a snake_case key.
        /// </summary>
        [Column("printer_name")]
        public string PrinterName { get; set; }

        [Column("js_print_command"), JsonProperty("js_print_command")]
        public string JsPrintCommand { get; set; }

        [Column("is_black"), JsonProperty("is_black"), JsonConverter(typeof(BoolConverter))]
        public bool IsBlack { get; set; }

        [Column("is_red"), JsonProperty("is_red"), JsonConverter(typeof(BoolConverter))]
        public bool IsRed { get; set; }

        /// <summary>
        /// The font size is kept as a string, not a number, exactly as received.
        /// </summary>
        [Column("font_size"), JsonProperty("font_size")]
        public string FontSize { get; set; }

        /// <summary>
        /// Nothing here limits the default flag to a single row.
        /// </summary>
        [Column("is_default_printer"), JsonProperty("is_default_printer"), JsonConverter(typeof(BoolConverter))]
        public bool IsDefaultPrinter { get; set; }

        [Column("top_of_receipt_text"), JsonProperty("top_of_receipt_text")]
        public string TopOfReceiptText { get; set; }

        [Column("bottom_of_receipt_text"), JsonProperty("bottom_of_receipt_text")]
        public string BottomOfReceiptText { get; set; }

        [Column("synced_at"), JsonProperty("synced_at")]
        public DateTime? SyncedAt { get; set; }
    }
}
