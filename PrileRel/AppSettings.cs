/*
 * Holds the client's settings and session state in static properties shared by the whole process.
 * The API addresses are built from BASE_URL, and the database, log and print paths from
 * APP_DATA_FOLDER. Because these derived values are computed on every read, changing either base
 * value moves all of them at once.
 */
using PrileRel.Model;
using System;
using System.Collections.Generic;
using System.IO;

namespace PrileRel
{
    public static class AppSettings
    {
        public static string BASE_URL { get; set; } = string.Empty;

        public static string API_URL
        {
            // A trailing slash is trimmed so "x/" and "x" both give "x/api"; a null BASE_URL gives
            // just "/api".
            get { return (BASE_URL ?? string.Empty).TrimEnd('/') + "/api"; }
        }

        public static string API_AUTH_URL
        {
            get { return API_URL + "/auth"; }
        }

        /// <summary>
        /// Defaults to a PrileRel folder under the user's local application data; the tests point
        /// it at a temporary folder instead, and every derived path follows.
        /// </summary>
        public static string APP_DATA_FOLDER { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrileRel");

        public static string DB_FILE
        {
            get { return Path.Combine(APP_DATA_FOLDER, "PrileRel.db"); }
        }

        public static string APP_DATA_LOGS_FOLDER
        {
            get { return Path.Combine(APP_DATA_FOLDER, "Logs"); }
        }

        public static string APP_DATA_PRINT_FOLDER
        {
            get { return Path.Combine(APP_DATA_FOLDER, "Print"); }
        }

        /// <summary>
        /// Ids are kept as strings; the tests read them back with Convert.ToInt32, so they must
        /// hold whole numbers there.
        /// </summary>
        public static string EMPLOYEE_TOKEN { get; set; }
        public static string EMPLOYEE_ID { get; set; }
        public static string EMPLOYEE_NAME { get; set; }
        public static string EMPLOYEE_ROLE { get; set; }
        public static string STATION_ID { get; set; }
        public static string CASHIN_ID { get; set; }
        public static string LAST_CASHIN_ID { get; set; }
        public static string CLIENT_NAME { get; set; }
        public static string PRINT_TO_FILE { get; set; }
        public static string DRAWER_NAME { get; set; }

        public static CashinModel CASHIN { get; set; }
        public static CashinModel LAST_CASHIN { get; set; }

        public static List<ProductModel> PRODUCTS { get; set; } = new List<ProductModel>();
        public static List<PrinterModel> PRINTERS { get; set; } = new List<PrinterModel>();

        public static bool IsOnline { get; set; }
        public static bool FULL_WINDOW { get; set; }

        public static double SYNC_AFTER { get; set; }

        public static int Thiscashier { get; set; }
        public static int Allcashier { get; set; }
    }
}
