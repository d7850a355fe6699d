/*
 * Carries the answer to a login: status and message, the session token and employee, the open and
 * last cash-in, product and printer lists, the highest sale and sale-line ids, and two cashier
 * counts.
 */
using System.Collections.Generic;

namespace PrileRel.Model
{
    public class LoginRootObject
    {
        public string status { get; set; }
        public string message { get; set; }
        public string token { get; set; }
        public EmployeeModel employee { get; set; }
        public CashinModel cashin { get; set; }
        public CashinModel last_cashin { get; set; }
        public int last_cashin_id { get; set; }
        public string client_name { get; set; }
        public List<ProductModel> products { get; set; }
        public List<PrinterModel> printers { get; set; }
        public int sales_last_id { get; set; }
        public int sale_details_last_id { get; set; }
        public int this_cashier { get; set; }
        public int all_cashier { get; set; }
    }
}
