/*
 * Authenticates an API call by matching the ApiKey header value against the customers' keys. For
 * management calls it also requires the customer's ManagementAPI flag. Both failures leave through
 * the HttpResponseException built by ErrorHandling, with code ERR#01.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Ralvivia.PEXIP.Api.DB;
using Ralvivia.PEXIP.Api.Models;
using Ralvivia.PEXIP.Api.Util;

namespace Ralvivia.PEXIP.Api.Security
{
    public static class ApiSecurityHelper
    {
        public const string ApiKeyHeader = "ApiKey";

        /// <summary>
        /// Returns the customer whose key came in the ApiKey header; throws 401 for no or an
        /// unknown key, and 403 for a management call by a customer without ManagementAPI.
        /// </summary>
        public static Customer CheckRequestAuthorization(HttpRequestMessage request, bool managementApi = false)
        {
            Customer customer = null;
            if (request != null && request.Headers.TryGetValues(ApiKeyHeader, out var values))
            {
                // Only the first ApiKey header value is used, and an empty one counts as no key.
                string apiKey = values.FirstOrDefault();
                if (!string.IsNullOrEmpty(apiKey))
                {
                    using (var db = new ApiDBContext())
                    {
                        // The customer is read without change tracking, and the context is
                        // disposed before the customer is returned.
                        customer = db.Customers.AsNoTracking().FirstOrDefault(c => c.ApiKey == apiKey);
                    }
                }
            }

            if (customer == null)
            {
                throw ErrorHandling.ExitAndShowError(request, HttpStatusCode.Unauthorized, "ERR#01",
                    "A valid API key is required!");
            }

            if (managementApi && !customer.ManagementAPI)
            {
                throw ErrorHandling.ExitAndShowError(request, HttpStatusCode.Forbidden, "ERR#01",
                    "This account may not use the management API!");
            }

            return customer;
        }
    }
}
