/*
 * Serves the management HTTP endpoints over one ApiDBContext that lives as long as the controller
 * and is disposed with it. Every action except HealthCheck first validates the request with
 * ApiSecurityHelper.CheckRequestAuthorization(Request, true), then reads or writes entities
 * through that context. The endpoints cover encryption key and Pexip credential setup, customer
 * and stock-room creation, deletion marking, stock need calculation, audit logging and health
 * reporting. HealthHeartbeat stamps times on the newest HealthStatus row, and HealthCheck reads
 * that same newest row back.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Results;
using Ralvivia.PEXIP.Api.DB;
using Ralvivia.PEXIP.Api.Models;
using Ralvivia.PEXIP.Api.Security;
using Ralvivia.PEXIP.Api.Util;
using Serilog;
using Serilog.Events;

namespace Ralvivia.PEXIP.Api.Controllers
{
    public class ManagementController : ApiController
    {
        /// <summary>
        /// One context per controller instance; every query and SaveChanges in the actions goes
        /// through it until Dispose releases it.
        /// </summary>
        private ApiDBContext db = new ApiDBContext();

        [HttpPost]
        public void SetEncryptionKey(string key)
        {
            // The null check runs before authorization, so a missing key is rejected with an
            // argument error whoever the caller is.
            if (key == null) throw new ArgumentNullException(nameof(key));
            // The customer returned by the authorization check is used only to name the caller in
            // the log.
            Customer customer = ApiSecurityHelper.CheckRequestAuthorization(Request, true);
            if (key.Length < 100)
            {
                throw new ArgumentException("Key must be at least 100 characters.", nameof(key));
            }
            Log.Information("Management - SetEncryptionKey called by " + customer.Code);
            Encryption.SetEncryptionKey(key);
        }

        [HttpPost]
        public void SetPexipUser(string username, string password)
        {
            if (string.IsNullOrEmpty(username)) throw new ArgumentNullException(nameof(username));
            if (string.IsNullOrEmpty(password)) throw new ArgumentNullException(nameof(password));
            ApiSecurityHelper.CheckRequestAuthorization(Request, true);
            // Only the first row is read, so a single PEXIPConfig row serves as the whole
            // configuration.
            PEXIPConfig pexipConfig = db.PEXIPConfig.FirstOrDefault();
            // An existing row is updated in place; otherwise a new row is inserted, and both paths
            // are saved by the one SaveChanges below.
            if (pexipConfig != null)
            {
                // Both credentials are stored in encrypted form, each with its own fixed salt
                // string.
                pexipConfig.Password = Encryption.Encrypt(password, "Pexip#UserSalt");
                pexipConfig.Username = Encryption.Encrypt(username, "Pexip#PassSalt");
            }
            else
            {
                var newPE = new PEXIPConfig()
                {
                    Password = Encryption.Encrypt(password, "Pexip#UserSalt"),
                    Username = Encryption.Encrypt(username, "Pexip#PassSalt"),
                };
                db.PEXIPConfig.Add(newPE);
            }
            db.SaveChanges();

        }

        [HttpGet]
        public Customer[] GetCustomers()
        {
            Customer customer = ApiSecurityHelper.CheckRequestAuthorization(Request, true);
            Log.Verbose("Management - GetCustomers called by customer " + customer.Code);
            // ToArray loads every customer before ApiKey is cleared on the loaded objects.
            var customers = db.Customers.ToArray();
            foreach (Customer c in customers)
            {
                // No SaveChanges runs in this action, so clearing ApiKey changes only the response
                // and leaves the stored key as it is.
                c.ApiKey = null;
            }
            return customers;
        }

        [HttpPost]
        public void WriteAuditLog(LogRow row)
        {
            if (row == null) throw new ArgumentNullException(nameof(row));
            ApiSecurityHelper.CheckRequestAuthorization(Request, true);
            // Enum.Parse is case-sensitive here: "Warning" parses, "warning" throws
            // ArgumentException, and a null Severity throws ArgumentNullException.
            var logEventLevel = (LogEventLevel)Enum.Parse(typeof(LogEventLevel), row.Severity);
            Log.Write(logEventLevel, "Component:" + row.Component + "; Message:" + row.Message);
        }

        /// <summary>
        /// This is called to insert the new rooms being reserved in the Pexip Infinity.
        /// </summary>
        [HttpPost]
        public StockRoom NewStock(StockRoom vmr)
        {
            if (vmr == null) throw new ArgumentNullException(nameof(vmr));
            Customer customer = ApiSecurityHelper.CheckRequestAuthorization(Request, true);
            Log.Verbose("Management - NewStock called by managment " + customer.Code);
            // The owning customer must already exist; its code comes from the posted room.
            Customer vmrCustomer = db.Customers.Where(ro => ro.Code == vmr.CustomerCode).FirstOrDefault();
            if (vmrCustomer == null)
            {
                throw new ArgumentException("Customer code does not exist.");
            }
            // The customer was loaded by this same context, so it stays unchanged when the room is
            // added and no duplicate customer row is inserted.
            vmr.Customer = vmrCustomer;
            var room = db.RoomStock.Add(vmr);
            db.SaveChanges();
            return room;
        }

        [HttpPost]
        public void NewCustomer(Customer newCustomer)
        {
            if (newCustomer == null) throw new ArgumentNullException(nameof(newCustomer));
            Customer customer = ApiSecurityHelper.CheckRequestAuthorization(Request, true);
            Log.Verbose("Management - NewCustomer called by management " + customer.Code);
            // Whatever the request body says, a customer created here is stored with ManagementAPI
            // set to false.
            newCustomer.ManagementAPI = false;
            db.Customers.Add(newCustomer);
            db.SaveChanges();
        }

        /// <summary>
        /// Gets rooms that was marked for deletion from the management api.
        /// </summary>
        /// <param name="customerCode">Customer code</param>
        /// <returns>Array of VMRs marked for deletion</returns>
        [HttpGet]
        public StockRoom[] GetRoomsToDelete(string customerCode)
        {
            Customer customer = ApiSecurityHelper.CheckRequestAuthorization(Request, true);

            Log.Verbose("Management - GetRoomsToDelete called by managment " + customer.Code + " for customer " + customerCode);
            // Selects rooms that are flagged for deletion but not yet confirmed deleted;
            // MarkRoomDeleted is what removes a room from this list.
            var rooms = db.RoomStock.Where(rs => rs.Customer.Code == customerCode && rs.MarkForDeletion == true && rs.Deleted == false);
            return rooms.ToArray();
        }

        /// <summary>
        /// Mark a stock VMR as deleted.
        /// </summary>
        /// <param name="Id">ID of meeting platform stock VMR</param>
        [HttpPost]
        public void MarkRoomDeleted(Guid Id)
        {
            Customer customer = ApiSecurityHelper.CheckRequestAuthorization(Request, true);
            Log.Information("Management - MarkRoomDeleted called by managment " + customer.Code + ", Id " + Id.ToString());
            var room = db.RoomStock.Where(rs => rs.Id == Id).FirstOrDefault();
            if (room != null)
            {
                // Setting both flags takes the room out of this query and out of the free-stock
                // count in GetStockNeed.
                room.MarkForDeletion = true;
                room.Deleted = true;
                db.SaveChanges();

            }
            else
            {
                // An unknown Id returns 404 with code ERR#06 instead of failing silently.
                throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.NotFound, "ERR#06", "The requested item was not found! ");
            }
        }

        /// <summary>
        /// Calculate if the customer is in need of extra stocks.
        /// </summary>
        /// <param name="customerCode">customer code</param>
        /// <returns>How many rooms needed to top-up for the account. Zero (or lower) number indicates this account do not require additional stock created.</returns>
        [HttpGet]
        public int GetStockNeed(string customerCode)
        {
            Customer customer = ApiSecurityHelper.CheckRequestAuthorization(Request, true);
            Log.Verbose("MarkRoomDeleted - NewStock called by customer " + customer.Code + " for customer " + customerCode);
            // Free stock means rooms of this customer with no assigned meeting that are neither
            // marked for deletion nor deleted.
            var currentStockCount = db.RoomStock.Where(rs => rs.Customer.Code == customerCode &&
                              rs.AssignedMeeting == null && rs.MarkForDeletion == false && rs.Deleted == false).Count();
            var customerData = db.Customers.Where(ro => ro.Code == customerCode).FirstOrDefault();
            // An unknown customer code returns 404 with ERR#06; the count above has already run by
            // then.
            if (customerData == null)
            {
                throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.NotFound, "ERR#06", "The requested item was not found! ");
            }
            var poolSize = customerData.RoomPoolSize;
            // Example: RoomPoolSize 10 with 7 free rooms returns 3, and with 12 free rooms it
            // returns -2, meaning no new stock is needed.
            return poolSize - currentStockCount;

        }

        /// <summary>
        /// General health check (ping) endpoint for REST API.
        /// </summary>
        /// <returns> HTTP 200 - OK (no content)
        /// or HTTP 500 Internal server error, just so that checking clients knows something is wrong.</returns>
        [HttpGet]
        public HttpResponseMessage HealthCheck()
        {
            HealthStatus result = null;
            HttpResponseMessage response = null;
            try
            {
                Log.Verbose("Management - HealthCheck");
                // Only the newest status row by DateCreated decides the answer.
                result = db.HealthStatus.OrderByDescending(p => p.DateCreated).FirstOrDefault();
                // A true OverallStatus gives 200 with the row as body; anything else gives 503
                // with the row and an explanatory reason phrase.
                if (result.OverallStatus)
                {
                    response = Request.CreateResponse(HttpStatusCode.OK, result);
                }
                else
                {
                    response = Request.CreateResponse(HttpStatusCode.ServiceUnavailable, result);
                    response.ReasonPhrase = "Some services may be unavailable. See body for details.";
                }
            }
            catch (System.Data.SqlClient.SqlException sex)
            {
                Log.Error(sex, "SqlException connecting to DB");
                if (result == null)
                {
                    result = new HealthStatus();
                }
                result.DatabaseConnectivity = false;
                response = Request.CreateResponse(HttpStatusCode.ServiceUnavailable, result);
                response.ReasonPhrase = "Database connectivity failure!";
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unhandled HealthCheck exception");
                response = Request.CreateErrorResponse(HttpStatusCode.ServiceUnavailable, "An error has ocurred.");
            }

            return response;
        }

        [HttpPost]
        public void HealthHeartbeat(string system)
        {
            if (string.IsNullOrEmpty(system)) throw new ArgumentNullException(nameof(system));
            ApiSecurityHelper.CheckRequestAuthorization(Request, true);
            Log.Verbose("HealthHeartbeat " + system);
            // The newest row is updated in place, so heartbeats do not add a row per call.
            var hb = db.HealthStatus.OrderByDescending(p => p.DateCreated).FirstOrDefault();
            // The first heartbeat against an empty table creates the row that later heartbeats and
            // HealthCheck use.
            if (hb == null)
            {
                hb = new HealthStatus();
                db.HealthStatus.Add(hb);
            }
            // Matching is case-insensitive: "meetingPlatform" and "MEETINGPLATFORM" both hit the
            // first case.
            switch (system.ToUpperInvariant())
            {
                case "MEETINGPLATFORM":
                    // Heartbeat times are recorded in server local time.
                    hb.LastMeetingPlatformHeartbeet = DateTime.Now;
                    break;

                case "CLEANUPROOMSCHEDULE":
                    hb.LatestCleanupRoomScheduleHeartbeet = DateTime.Now;
                    break;

                case "NEWSTOCKSCHEDULE":
                    hb.LatestNewStockScheduleHeartbeet = DateTime.Now;
                    break;
                // An unrecognised system name updates no timestamp, but SaveChanges below still
                // runs and stores a newly created row.
                default:
                    break;

            }
            db.SaveChanges();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The context is released only on managed disposal, when the framework disposes
                // the controller after the request.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
