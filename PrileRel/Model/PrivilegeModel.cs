/*
 * Maps a named set of permission flags to the SQLite table privileges and to JSON; EmployeeModel
 * holds one of these, read nested from its JSON. Every flag goes through BoolConverter in both
 * directions. For each flag, the column and the JSON key share one snake_case name.
 */
using Newtonsoft.Json;
using PrileRel.Helpers;
using SQLite;
using System;


namespace PrileRel.Model
{
    [Table("privileges")]
    public class PrivilegeModel
    {
        /// <summary>
        /// SQLite assigns this primary key on insert, and it is also written to JSON as local_key.
        /// </summary>
        [JsonProperty("local_key")]
        [PrimaryKey, AutoIncrement, Column("local_key")]
        public int LocalKey { get; set; }

        /// <summary>
        /// The server's key arrives as JSON id and is stored in remote_key, apart from the local
        /// key.
        /// </summary>
        [Column("remote_key"), JsonProperty("id")]
        public int RemoteKey { get; set; }

        [Column("name"), JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// A missing JSON key leaves a flag false, because bool defaults to false, so an absent
        /// flag reads the same as a denied one.
        /// </summary>
        [Column("access_portal"), JsonProperty("access_portal"), JsonConverter(typeof(BoolConverter))]
        public bool AccessPortal { get; set; }

        [Column("manage_employees"), JsonProperty("manage_employees"), JsonConverter(typeof(BoolConverter))]
        public bool ManageEmployees { get; set; }

        [Column("manage_messages"), JsonProperty("manage_messages"), JsonConverter(typeof(BoolConverter))]
        public bool ManageMessages { get; set; }

        [Column("manage_addresses"), JsonProperty("manage_addresses"), JsonConverter(typeof(BoolConverter))]
        public bool ManageAddresses { get; set; }

        [Column("manage_tasks"), JsonProperty("manage_tasks"), JsonConverter(typeof(BoolConverter))]
        public bool ManageTasks { get; set; }

        [Column("manage_cashins"), JsonProperty("manage_cashins"), JsonConverter(typeof(BoolConverter))]
        public bool ManageCashins { get; set; }

        [Column("manage_web"), JsonProperty("manage_web"), JsonConverter(typeof(BoolConverter))]
        public bool ManageWeb { get; set; }

        [Column("manage_pos"), JsonProperty("manage_pos"), JsonConverter(typeof(BoolConverter))]
        public bool ManagePos { get; set; }

        [Column("manage_tickets"), JsonProperty("manage_tickets"), JsonConverter(typeof(BoolConverter))]
        public bool ManageTickets { get; set; }

        [Column("manage_restaurant"), JsonProperty("manage_restaurant"), JsonConverter(typeof(BoolConverter))]
        public bool ManageRestaurant { get; set; }

        [Column("manage_timeclock"), JsonProperty("manage_timeclock"), JsonConverter(typeof(BoolConverter))]
        public bool ManageTimeclock { get; set; }

        [Column("manage_mobile_app"), JsonProperty("manage_mobile_app"), JsonConverter(typeof(BoolConverter))]
        public bool ManageMobileApp { get; set; }

        /// <summary>
        /// The property name is plural, but the column and JSON key are the singular
        /// manage_print_setting. Raw queries and payloads must use that spelling.
        /// </summary>
        [Column("manage_print_setting"), JsonProperty("manage_print_setting"), JsonConverter(typeof(BoolConverter))]
        public bool ManagePrintSettings { get; set; }

        [Column("view_reports"), JsonProperty("view_reports"), JsonConverter(typeof(BoolConverter))]
        public bool ViewReports { get; set; }

        [Column("view_ticket_reports"), JsonProperty("view_ticket_reports"), JsonConverter(typeof(BoolConverter))]
        public bool ViewTicketReports { get; set; }

        [Column("view_restaurant_reports"), JsonProperty("view_restaurant_reports"), JsonConverter(typeof(BoolConverter))]
        public bool ViewRestaurantReports { get; set; }

        [Column("view_employee_reports"), JsonProperty("view_employee_reports"), JsonConverter(typeof(BoolConverter))]
        public bool ViewEmployeeReports { get; set; }

        /// <summary>
        /// This property is referenced in code as viewRequestCenter, with a lower-case v, unlike
        /// its neighbours.
        /// </summary>
        [Column("view_request_center"), JsonProperty("view_request_center"), JsonConverter(typeof(BoolConverter))]
        public bool viewRequestCenter { get; set; }

        [Column("send_messages"), JsonProperty("send_messages"), JsonConverter(typeof(BoolConverter))]
        public bool SendMessages { get; set; }

        [Column("send_replies"), JsonProperty("send_replies"), JsonConverter(typeof(BoolConverter))]
        public bool SendReplies { get; set; }

        /// <summary>
        /// Nullable, so a privilege row can exist without any sync time.
        /// </summary>
        [Column("synced_at"), JsonProperty("synced_at")]
        public DateTime? SyncedAt { get; set; }

    }
}
