/*
 * Fetches the event's products from the API's /event-tickets endpoint using the employee's bearer
 * token, and deserializes the data.tickets array of the reply into ProductModel objects.
 * DataService calls it to seed categories when the local table is empty. Exceptions are rethrown
 * to that caller.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrileRel.Helpers;
using PrileRel.Model;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrileRel.Service.Remote
{
    public static class EventAPI
    {
        public static async Task<IEnumerable<ProductModel>> GetAsync()
        {
            List<ProductModel> eventTickets = new List<ProductModel>();
            try
            {
                var client = new RestClient(AppSettings.API_URL);
                var request = new RestRequest("/event-tickets", Method.GET);
                request.AddHeader("Authorization", string.Format("Bearer {0}", AppSettings.EMPLOYEE_TOKEN));
                var response = await client.ExecuteGetTaskAsync(request);
                if (response != null)
                {
                    JsonSerializerSettings deserializerSettings = new JsonSerializerSettings()
                    {
                        ContractResolver = new CustomContractResolver(serialize: true)
                    };
                    JObject objectData = JObject.Parse(response.Content);
                    // If "data" or "tickets" is missing, indexing a null token throws
                    // NullReferenceException, which the catch rethrows. A body that is not JSON
                    // makes JObject.Parse throw in the same way.
                    eventTickets = JsonConvert.DeserializeObject<List<ProductModel>>(objectData["data"]["tickets"].ToString(), deserializerSettings);
                }

            }
            catch (Exception)
            {
                throw;
            }
            return eventTickets;
        }

    }
}
