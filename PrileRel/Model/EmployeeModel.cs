/*
 * Maps an employee to the SQLite table employees and to JSON. LocalKey is assigned locally and the
 * server id is kept in RemoteKey. Role, Pin and the receipt-print settings are stored as numbers.
 * The attached privilege set arrives nested in the JSON but is not stored with the employee row.
 */
using Newtonsoft.Json;
using PrileRel.Helpers;
using SQLite;
using System;

namespace PrileRel.Model
{
    [Table("employees")]
    public class EmployeeModel
    {
        [JsonProperty("local_key")]
        [PrimaryKey, AutoIncrement, Column("local_key")]
        public int LocalKey { get; set; }

        [Column("remote_key"), JsonProperty("id")]
        public int RemoteKey { get; set; }

        [Column("name"), JsonProperty("name")]
        public string Name { get; set; }

        [Column("first_name"), JsonProperty("first_name")]
        public string FirstName { get; set; }

        [Column("last_name"), JsonProperty("last_name")]
        public string LastName { get; set; }

        [Column("email"), JsonProperty("email")]
        public string Email { get; set; }

        [Column("role"), JsonProperty("role")]
        public int Role { get; set; }

        [Column("username"), JsonProperty("username")]
        public string UserName { get; set; }

        [Column("pin"), JsonProperty("pin")]
        public int Pin { get; set; }

        /// <summary>
        /// Job codes and pay rates are each kept as a single string, as received; nothing here
        /// splits them.
        /// </summary>
        [Column("available_job_codes"), JsonProperty("available_job_codes")]
        public string AvailableJobCodes { get; set; }

        [Column("available_pay_rates"), JsonProperty("available_pay_rates")]
        public string AvailablePayRates { get; set; }

        /// <summary>
        /// These are byte values rather than bools and do not use BoolConverter, so they hold
        /// whatever number the JSON gives.
        /// </summary>
        [Column("print_receipts_cash"), JsonProperty("print_receipts_cash")]
        public byte PrintReceiptsCash { get; set; }

        [Column("print_receipts_credit"), JsonProperty("print_receipts_credit")]
        public byte PrintReceiptsCredit { get; set; }

        [Column("synced_at"), JsonProperty("synced_at")]
        public DateTime? SyncedAt { get; set; }

        [JsonProperty("privilege")]
        [Ignore]
        public PrivilegeModel Privilege { get; set; }

    }
}
