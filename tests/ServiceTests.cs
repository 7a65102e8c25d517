/*
 * Runs end-to-end tests over HTTP against the running service and against the platform it pushes
 * settings to. ServiceFixture is built once for the test class: it inserts a management customer
 * through a python3 script, sets the encryption key and the platform credentials, and offers Send
 * for every call. Each test makes its own customers with random codes and keys. Tests therefore
 * share only the management key, the encryption key and the platform credentials, which one test
 * changes and then restores. Join links are not followed automatically, so the 307 and its
 * Location can be checked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ralvivia.PEXIP.Api.Tests
{
    /// <summary>
    /// The running service, started by run.sh: the first management customer is added as README
    /// tells a new user to, then the encryption key and the platform credentials are set.
    /// </summary>
    public class ServiceFixture
    {
        /// <summary>
        /// Each setting comes from an environment variable, falling back to a local default. The
        /// platform user and password must be ones the platform accepts, since PlatformSettings
        /// also logs in with them.
        /// </summary>
        public static readonly string ServiceUrl = Setting("SERVICE_URL", "http://127.0.0.1:8080");
        public static readonly string PlatformUrl = Setting("PLATFORM_URL", "http://127.0.0.1:8081");
        public static readonly string PlatformUser = Setting("PLATFORM_USER", "platform-admin");
        public static readonly string PlatformPassword = Setting("PLATFORM_PASSWORD", "platform-secret");
        /// <summary>
        /// Redirects are not followed, so join calls return the 307 and its Location header for
        /// checking.
        /// </summary>
        public readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        /// <summary>
        /// A fresh key on each run, so inserting it again never clashes with the unique ApiKey
        /// index.
        /// </summary>
        public readonly string ManagementKey = "management-" + Guid.NewGuid();

        public ServiceFixture()
        {
            string sql = Path.GetTempFileName();
            // The row is written straight into the table because the Management calls themselves
            // need a management key. ManagementAPI is 1 and the pool size 0.
            File.WriteAllText(sql, "INSERT INTO [dbo].[Customers] ([Code], [ApiKey], [ManagementAPI], [RoomPoolSize], [DefaultView], " +
                "[EnableChat], [EnableOverlayText], [MaxCallRateIncoming], [MaxCallRateOutgoing]) " +
                "VALUES (N'admin', N'" + ManagementKey + "', 1, 0, NULL, 0, 0, 0, 0)");
            // The script and its data directory come from environment variables, and each path is
            // quoted so spaces survive.
            var insert = Process.Start(new ProcessStartInfo("python3",
                "\"" + Setting("SQLSERVER_STANDIN", "") + "\" --data \"" + Setting("SQL_DATA", "") + "\" --run \"" + sql + "\"") { UseShellExecute = false });
            insert.WaitForExit();
            Assert.Equal(0, insert.ExitCode);
            // The key is set first because SetPexipUser stores the credentials encrypted, and
            // Encryption throws until a key is set. A 120-character key is used because the
            // service refuses a 99-character one.
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Post, "Management/SetEncryptionKey?key=" + new string('k', 120), ManagementKey).StatusCode);
            SetPlatformUser(PlatformUser, PlatformPassword);
        }

        /// <summary>
        /// Only an unset variable falls back to the default; a variable set to an empty string
        /// yields the empty string.
        /// </summary>
        private static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

        public void SetPlatformUser(string user, string password) =>
            Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Post, "Management/SetPexipUser?username=" + user + "&password=" + password, ManagementKey).StatusCode);

        /// <summary>
        /// Builds ServiceUrl/Api/path to match the Api/{controller}/{action} route; for example,
        /// path VMR/ListMeetings calls the ListMeetings action of the VMR controller. The ApiKey
        /// header is added only when a key is given.
        /// </summary>
        public HttpResponseMessage Send(HttpMethod method, string path, string key, object body = null)
        {
            var request = new HttpRequestMessage(method, ServiceUrl + "/Api/" + path);
            if (key != null)
                request.Headers.Add("ApiKey", key);
            // Every POST carries a JSON body, an empty one when none is given, so POSTs without
            // parameters still send a content type.
            if (body != null || method == HttpMethod.Post)
                request.Content = new StringContent(body == null ? "" : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return Http.SendAsync(request).Result;
        }
    }

    /// <summary>
    /// The class fixture is built once and shared by every test here. State that one test changes,
    /// such as the platform credentials, is therefore seen by the others.
    /// </summary>
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture service;

        public ServiceTests(ServiceFixture service)
        {
            this.service = service;
        }

        private HttpResponseMessage Get(string path, string key) => service.Send(HttpMethod.Get, path, key);

        private HttpResponseMessage Post(string path, string key, object body = null) => service.Send(HttpMethod.Post, path, key, body);

        /// <summary>
        /// Fails with the status code and body in the message before parsing, so a failed call
        /// shows what the service answered.
        /// </summary>
        private static JToken Json(HttpResponseMessage response)
        {
            string text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, (int)response.StatusCode + " " + text);
            return JToken.Parse(text);
        }

        /// <summary>
        /// The error body is the HttpError built by ErrorHandling, whose ErrorCode entry holds
        /// codes such as ERR#06.
        /// </summary>
        private static void AssertError(HttpResponseMessage response, HttpStatusCode status, string errorCode)
        {
            Assert.Equal(status, response.StatusCode);
            Assert.Equal(errorCode, (string)JToken.Parse(response.Content.ReadAsStringAsync().Result)["ErrorCode"]);
        }

        /// <summary>
        /// A "c" followed by 10 hex digits makes 11 characters, inside the 20 that Customer.Code
        /// allows, and random enough that tests do not share customers.
        /// </summary>
        private static string NewCode() => "c" + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// Creates a customer through the management API and returns its new key. The call rates
        /// 1024 and 2048 and the theme-&lt;code&gt; view are what the join tests later find on the
        /// platform.
        /// </summary>
        private string NewCustomer(string code = null, int rooms = 0, int poolSize = 3)
        {
            code = code ?? NewCode();
            string key = "key-" + Guid.NewGuid();
            Assert.Equal(HttpStatusCode.NoContent, Post("Management/NewCustomer", service.ManagementKey, new
            {
                Code = code, ApiKey = key, RoomPoolSize = poolSize, DefaultView = "theme-" + code,
                EnableChat = true, EnableOverlayText = false, MaxCallRateIncoming = 1024, MaxCallRateOutgoing = 2048
            }).StatusCode);
            for (int i = 0; i < rooms; i++)
                AddRoom(code);
            return key;
        }

        /// <summary>
        /// Registers a free room at the platform address. The meeting URLs keep a [NAME]
        /// placeholder, which the join answer fills with the URL-encoded participant name, as in
        /// name=Anna%20Host.
        /// </summary>
        private JToken AddRoom(string code)
        {
            string room = Guid.NewGuid().ToString("N");
            return Json(Post("Management/NewStock", service.ManagementKey, new
            {
                CustomerCode = code, ManagementHost = ServiceFixture.PlatformUrl,
                ResourceUrl = "/api/admin/configuration/v1/conference/" + room + "/",
                MeetingHostUrl = "https://meet.example/" + room + "/host?name=[NAME]",
                MeetingGuestUrl = "https://meet.example/" + room + "/guest?name=[NAME]"
            }));
        }

        /// <summary>
        /// Builds an order with two participants, one host and one guest, whose reference numbers
        /// are derived from the meeting's, e.g. x-host and x-guest.
        /// </summary>
        private static object Order(string reference, DateTime notBefore, string title = "Weekly review", string redirect = null) => new
        {
            ReferenceNo = reference, Title = title, NotBefore = notBefore, NotBeforeRedirect = redirect,
            Participants = new[]
            {
                new { Name = "Anna Host", IsHost = true, ReferenceNo = reference + "-host" },
                new { Name = "Bob Guest", IsHost = false, ReferenceNo = reference + "-guest" }
            }
        };

        private JToken CreateMeeting(string key, string reference, DateTime notBefore, string title = "Weekly review", string redirect = null) =>
            Json(Post("VMR/CreateMeeting", key, Order(reference, notBefore, title, redirect)));

        private static string JoinLink(JToken meeting, int participant) =>
            ((string)meeting["Participants"][participant]["OnlineMeetingUrl"]).Substring(ServiceFixture.ServiceUrl.Length + "/Api/".Length);

        /// <summary>The platform stand-in's resource of the room that a join answer points into.</summary>
        private static JToken PlatformSettings(HttpResponseMessage join)
        {
            var platform = new HttpClient();
            platform.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(ServiceFixture.PlatformUser + ":" + ServiceFixture.PlatformPassword)));
            string resource = "/api/admin/configuration/v1/conference/" + join.Headers.Location.Segments[1];
            return JToken.Parse(platform.GetStringAsync(ServiceFixture.PlatformUrl + resource).Result);
        }

        private JToken RoomsToDelete(string code) => Json(Get("Management/GetRoomsToDelete?customerCode=" + code, service.ManagementKey));

        [Fact]
        public void CreateMeeting_AnswersWithDecryptedTitleAndJoinLinks()
        {
            var meeting = CreateMeeting(NewCustomer(), "create-1", DateTime.Now);

            Assert.Equal("Weekly review", (string)meeting["Title"]);
            Assert.Equal(new[] { "Anna Host", "Bob Guest" }, meeting["Participants"].Select(p => (string)p["Name"]).OrderBy(n => n));
            foreach (var p in meeting["Participants"])
                Assert.Equal(ServiceFixture.ServiceUrl + "/Api/VMR/MeetingRedirect?KEY=" + p["Id"], (string)p["OnlineMeetingUrl"]);
        }

        [Fact]
        public void RequestMeeting_ByIdAndByReferenceNo_BlanksTitleAndNames()
        {
            string key = NewCustomer();
            var created = CreateMeeting(key, "request-1", DateTime.Now);

            // Both lookups return the same meeting, but with the title and every participant name
            // blank, unlike the CreateMeeting answer.
            foreach (var path in new[] { "VMR/RequestMeeting?Id=" + created["Id"], "VMR/RequestMeetingByReferenceNo?referenceNo=request-1" })
            {
                var meeting = Json(Get(path, key));
                Assert.Equal((string)created["Id"], (string)meeting["Id"]);
                Assert.Null((string)meeting["Title"]);
                Assert.Equal(2, meeting["Participants"].Count());
                Assert.All(meeting["Participants"], p => Assert.Null((string)p["Name"]));
            }
        }

        [Fact]
        public void ListMeetings_ListsOnlyThisCustomersMeetingsThatAreNotDeleted()
        {
            string key = NewCustomer();
            var kept = CreateMeeting(key, "list-1", DateTime.Now);
            var deleted = CreateMeeting(key, "list-2", DateTime.Now);
            // Another customer reuses list-1: reference numbers are per customer, and that
            // customer's meeting must not appear in this list.
            CreateMeeting(NewCustomer(), "list-1", DateTime.Now);
            Assert.Equal(HttpStatusCode.NoContent, Post("VMR/DeleteMeeting?Id=" + deleted["Id"], key).StatusCode);

            var rows = Json(Get("VMR/ListMeetings", key));

            Assert.Equal(new[] { (string)kept["Id"] }, rows.Select(r => (string)r["Id"]));
            Assert.Equal("list-1", (string)rows[0]["ReferenceNo"]);
        }

        [Fact]
        public void UpdateMeeting_ByIdAndByReferenceNo_MatchesChangesAddsAndRemovesParticipants()
        {
            string key = NewCustomer();
            // The start is a day ahead and no one has joined, so updates are still allowed;
            // compare ERR#08 in MeetingValidation.
            var meeting = CreateMeeting(key, "update-1", DateTime.Now.AddDays(1));
            var host = meeting["Participants"].First(p => (bool)p["IsHost"]);

            // With an Id, participants that carry an Id are matched and renamed, those without one
            // are added, and the guest left out is removed.
            var byId = Json(Post("VMR/UpdateMeeting", key, new
            {
                Id = meeting["Id"], ReferenceNo = "update-1", Title = "Changed title", NotBefore = DateTime.Now.AddDays(2),
                Participants = new object[]
                {
                    new { Id = host["Id"], Name = "Anna Renamed", IsHost = true, ReferenceNo = "update-1-host" },
                    new { Name = "Carl New", IsHost = false, ReferenceNo = "update-1-new" }
                }
            }));
            Assert.Equal("Changed title", (string)byId["Title"]);
            Assert.Equal(new[] { "Anna Renamed", "Carl New" }, byId["Participants"].Select(p => (string)p["Name"]).OrderBy(n => n));
            Assert.Contains(byId["Participants"], p => (string)p["Id"] == (string)host["Id"]);

            // Without an Id the meeting is found by its ReferenceNo, and only the one participant
            // listed remains.
            var byReference = Json(Post("VMR/UpdateMeeting", key, new
            {
                ReferenceNo = "update-1", Title = "Second change", NotBefore = DateTime.Now.AddDays(2),
                Participants = new object[] { new { Name = "Carl Host", IsHost = true, ReferenceNo = "update-1-new" } }
            }));
            Assert.Equal((string)meeting["Id"], (string)byReference["Id"]);
            Assert.Equal("Carl Host", (string)byReference["Participants"].Single()["Name"]);
            Assert.Single(Json(Get("VMR/RequestMeeting?Id=" + meeting["Id"], key))["Participants"]);

            // A participant with no ReferenceNo makes the update fail with 400 ERR#05.
            AssertError(Post("VMR/UpdateMeeting", key, new
            {
                ReferenceNo = "update-1", Title = "Third change", NotBefore = DateTime.Now.AddDays(2),
                Participants = new object[] { new { Name = "Carl Host", IsHost = true, ReferenceNo = "update-1-new" }, new { Name = "Dora", IsHost = false } }
            }), HttpStatusCode.BadRequest, "ERR#05");
        }

        [Fact]
        public void CloseMeeting_ByIdAndByReferenceNo_MarksTheAssignedRoomForDeletion()
        {
            string code = NewCode();
            string key = NewCustomer(code, rooms: 2);
            // Each meeting started a minute ago, so a join assigns a room at once; the customer
            // has two rooms, one for each meeting.
            var first = CreateMeeting(key, "close-1", DateTime.Now.AddMinutes(-1));
            var second = CreateMeeting(key, "close-2", DateTime.Now.AddMinutes(-1));
            Assert.Equal(HttpStatusCode.TemporaryRedirect, Get(JoinLink(first, 0), null).StatusCode);
            Assert.Equal(HttpStatusCode.TemporaryRedirect, Get(JoinLink(second, 0), null).StatusCode);
            // Rooms in use are not yet due for deletion. Each close, whether by Id or by
            // reference, adds its room to the list.
            Assert.Empty(RoomsToDelete(code));

            Assert.Equal(HttpStatusCode.NoContent, Post("VMR/CloseMeeting?Id=" + first["Id"], key).StatusCode);
            Assert.Single(RoomsToDelete(code));
            Assert.Equal(HttpStatusCode.NoContent, Post("VMR/CloseMeetingByReferenceNo?referenceNo=close-2", key).StatusCode);
            Assert.Equal(2, RoomsToDelete(code).Count());
        }

        [Fact]
        public void DeleteMeeting_ByIdAndByReferenceNo_IsGoneFromReadsAndLists()
        {
            string key = NewCustomer();
            var first = CreateMeeting(key, "delete-1", DateTime.Now);
            CreateMeeting(key, "delete-2", DateTime.Now);

            Assert.Equal(HttpStatusCode.NoContent, Post("VMR/DeleteMeeting?Id=" + first["Id"], key).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, Post("VMR/DeleteMeetingByReferenceNo?referenceNo=delete-2", key).StatusCode);

            // Deleted meetings answer 404 ERR#06, the same as meetings that never existed.
            AssertError(Get("VMR/RequestMeeting?Id=" + first["Id"], key), HttpStatusCode.NotFound, "ERR#06");
            AssertError(Get("VMR/RequestMeetingByReferenceNo?referenceNo=delete-2", key), HttpStatusCode.NotFound, "ERR#06");
            Assert.Empty(Json(Get("VMR/ListMeetings", key)));
        }

        [Fact]
        public void MeetingRedirect_BeforeTheStartWaitsThenAssignsARoomAndPushesTheSettings()
        {
            string code = NewCode();
            // The customer has one room. The two meetings an hour ahead must not take it, so the
            // started meeting still gets it.
            string key = NewCustomer(code, rooms: 1);
            var early = CreateMeeting(key, "join-1", DateTime.Now.AddHours(1));
            var redirected = CreateMeeting(key, "join-2", DateTime.Now.AddHours(1), redirect: "https://example.org/wait");
            var started = CreateMeeting(key, "join-3", DateTime.Now.AddMinutes(-1));

            // Before the start with no redirect, a 200 page is shown. With NotBeforeRedirect set,
            // a 307 goes to that address instead.
            var page = Get(JoinLink(early, 0), null);
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Contains("Fundurinn getur ekki hafist fyrr en", page.Content.ReadAsStringAsync().Result);
            var wait = Get(JoinLink(redirected, 0), null);
            Assert.Equal(HttpStatusCode.TemporaryRedirect, wait.StatusCode);
            Assert.Equal("https://example.org/wait", wait.Headers.Location.ToString());

            var host = Get(JoinLink(started, 0), null);
            var guest = Get(JoinLink(started, 1), null);

            Assert.Equal(HttpStatusCode.TemporaryRedirect, host.StatusCode);
            Assert.Equal(HttpStatusCode.TemporaryRedirect, guest.StatusCode);
            string hostUrl = host.Headers.Location.AbsoluteUri;
            Assert.EndsWith("/host?name=Anna%20Host", hostUrl);
            // Host and guest land in the same room; their URLs differ only in the host/guest path
            // and the filled-in name.
            Assert.Equal(hostUrl.Replace("/host?name=Anna%20Host", "/guest?name=Bob%20Guest"), guest.Headers.Location.AbsoluteUri);
            // The join pushed the customer's settings: DefaultView as the theme, chat as yes,
            // overlay text as 0, a tag made from a fixed prefix and the code, and no call rate for
            // this customer.
            var settings = PlatformSettings(host);
            Assert.Equal("theme-" + code, (string)settings["ivr_theme"]["name"]);
            Assert.Equal("yes", (string)settings["enable_chat"]);
            Assert.Equal(0, (int)settings["enable_overlay_text"]);
            Assert.Equal("Persephone-" + code, (string)settings["tag"]);
            Assert.Null(settings["max_callrate_in"]);
        }

        [Fact]
        public void MeetingRedirect_ForCustomerVirk_LetsAReviewMeetingStartTwoHoursEarlyWithCallRates()
        {
            // A fixed customer code that the service treats specially, with the call rates 1024
            // and 2048 set by NewCustomer.
            string key = NewCustomer("virk", rooms: 1);
            var review = CreateMeeting(key, "virk-1", DateTime.Now.AddHours(1), title: "Fundur um RÝNI mála");
            var other = CreateMeeting(key, "virk-2", DateTime.Now.AddHours(1), title: "Annar fundur");

            // An hour early, the meeting with the other title still gets the waiting page. The
            // guest of the meeting with the special title is let in, and the call rates are
            // pushed.
            Assert.Equal(HttpStatusCode.OK, Get(JoinLink(other, 0), null).StatusCode);
            var join = Get(JoinLink(review, 1), null);

            Assert.Equal(HttpStatusCode.TemporaryRedirect, join.StatusCode);
            Assert.EndsWith("/guest?name=Bob%20Guest", join.Headers.Location.AbsoluteUri);
            var settings = PlatformSettings(join);
            Assert.Equal(1024, (int)settings["max_callrate_in"]);
            Assert.Equal(2048, (int)settings["max_callrate_out"]);
        }

        [Fact]
        public void MeetingRedirect_WithoutAFreeRoomOrForAnUnknownParticipant_Fails()
        {
            string key = NewCustomer(rooms: 1);
            var first = CreateMeeting(key, "full-1", DateTime.Now.AddMinutes(-1));
            var second = CreateMeeting(key, "full-2", DateTime.Now.AddMinutes(-1));
            Assert.Equal(HttpStatusCode.TemporaryRedirect, Get(JoinLink(first, 0), null).StatusCode);

            // The only room is held by the first meeting, so the second join answers 503 ERR#07.
            // An unknown participant Id answers 404 ERR#06.
            AssertError(Get(JoinLink(second, 0), null), HttpStatusCode.ServiceUnavailable, "ERR#07");
            AssertError(Get("VMR/MeetingRedirect?KEY=" + Guid.NewGuid(), null), HttpStatusCode.NotFound, "ERR#06");
        }

        [Fact]
        public void SetPexipUser_WrongCredentialsMakeTheJoinFailAndAreLogged()
        {
            // Two rooms, so the final join does not depend on any room the failed join may hold.
            string key = NewCustomer(rooms: 2);
            var meeting = CreateMeeting(key, "credentials-1", DateTime.Now.AddMinutes(-1));
            var other = CreateMeeting(key, "credentials-2", DateTime.Now.AddMinutes(-1));
            try
            {
                // The platform refuses the wrong credentials, PEXIPService logs the failure and
                // rethrows, and the join answers 500. The log file is named by SERVICE_LOG.
                service.SetPlatformUser("wrong-user", "wrong-password");
                Assert.Equal(HttpStatusCode.InternalServerError, Get(JoinLink(meeting, 0), null).StatusCode);
                Assert.Contains("UpdateConferenceDetails failed", File.ReadAllText(Environment.GetEnvironmentVariable("SERVICE_LOG")));
            }
            finally
            {
                // The credentials are restored in finally because the fixture is shared; otherwise
                // a failure here would break the platform pushes of later tests.
                service.SetPlatformUser(ServiceFixture.PlatformUser, ServiceFixture.PlatformPassword);
            }
            Assert.Equal(HttpStatusCode.TemporaryRedirect, Get(JoinLink(other, 0), null).StatusCode);
        }

        [Fact]
        public void SetEncryptionKey_TakesALongKeyAndRefusesAShortOne()
        {
            Assert.Equal(HttpStatusCode.NoContent, Post("Management/SetEncryptionKey?key=" + new string('k', 120), service.ManagementKey).StatusCode);
            // A 99-character key is refused, and the title round trip that follows shows the
            // 120-character key stays in use.
            Assert.False(Post("Management/SetEncryptionKey?key=" + new string('k', 99), service.ManagementKey).IsSuccessStatusCode);

            Assert.Equal("Weekly review", (string)CreateMeeting(NewCustomer(), "key-1", DateTime.Now)["Title"]);
        }

        [Fact]
        public void GetCustomers_ListsCustomersWithTheirApiKeysBlanked()
        {
            string code = NewCode();
            NewCustomer(code);

            var customers = Json(Get("Management/GetCustomers", service.ManagementKey));

            Assert.Contains(customers, c => (string)c["Code"] == code && (int)c["RoomPoolSize"] == 3);
            // No listed customer exposes its key, the management customer included.
            Assert.All(customers, c => Assert.Null((string)c["ApiKey"]));
        }

        [Fact]
        public void WriteAuditLog_WritesTheRowToTheServiceLogAtItsSeverity()
        {
            string message = "audit " + Guid.NewGuid();
            Assert.Equal(HttpStatusCode.NoContent, Post("Management/WriteAuditLog", service.ManagementKey,
                new { Severity = "Warning", Component = "Scheduler", Message = message }).StatusCode);

            string line = File.ReadAllLines(Environment.GetEnvironmentVariable("SERVICE_LOG")).Single(l => l.Contains(message));
            // WRN is Serilog's three-letter form of Warning. The row's Component and Message
            // follow in that order.
            Assert.Contains("[WRN] Component:Scheduler; Message:" + message, line);
        }

        [Fact]
        public void NewStock_AddsAFreeRoomAndGetStockNeedCountsIt()
        {
            string code = NewCode();
            NewCustomer(code, poolSize: 5);
            // The need is 5 while the customer has no room, and 4 after AddRoom adds one free
            // room.
            Assert.Equal(5, (int)Json(Get("Management/GetStockNeed?customerCode=" + code, service.ManagementKey)));

            var room = AddRoom(code);

            Assert.NotEqual(Guid.Empty, (Guid)room["Id"]);
            Assert.Equal(4, (int)Json(Get("Management/GetStockNeed?customerCode=" + code, service.ManagementKey)));
            // A room for an unknown customer code is refused.
            Assert.False(Post("Management/NewStock", service.ManagementKey, new
            {
                CustomerCode = "no-such", ManagementHost = "http://x", ResourceUrl = "/r", MeetingHostUrl = "h", MeetingGuestUrl = "g"
            }).IsSuccessStatusCode);
        }

        [Fact]
        public void NewCustomer_KeyWorksOnTheMeetingApiOnly()
        {
            string key = NewCustomer();

            Assert.Empty(Json(Get("VMR/ListMeetings", key)));
            // The new customer lacks ManagementAPI, so the management call answers 403 ERR#01 from
            // ApiSecurityHelper.
            AssertError(Get("Management/GetCustomers", key), HttpStatusCode.Forbidden, "ERR#01");
        }

        [Fact]
        public void MarkRoomDeleted_TakesTheRoomOffTheDeletionList()
        {
            string code = NewCode();
            string key = NewCustomer(code, rooms: 1);
            var meeting = CreateMeeting(key, "mark-1", DateTime.Now.AddMinutes(-1));
            // The meeting is joined and closed first so its room reaches the deletion list; those
            // two answers are not checked here.
            Get(JoinLink(meeting, 0), null);
            Post("VMR/CloseMeeting?Id=" + meeting["Id"], key);
            string roomId = (string)RoomsToDelete(code).Single()["Id"];

            Assert.Equal(HttpStatusCode.NoContent, Post("Management/MarkRoomDeleted?Id=" + roomId, service.ManagementKey).StatusCode);

            Assert.Empty(RoomsToDelete(code));
            // An unknown room Id answers 404 ERR#06.
            AssertError(Post("Management/MarkRoomDeleted?Id=" + Guid.NewGuid(), service.ManagementKey), HttpStatusCode.NotFound, "ERR#06");
        }

        [Fact]
        public void HealthCheck_IsOkOnlyOnceEverySystemHasSentAHeartbeat()
        {
            // Heartbeats need a key, while HealthCheck is called without one.
            AssertError(Post("Management/HealthHeartbeat?system=MeetingPlatform", null), HttpStatusCode.Unauthorized, "ERR#01");
            Assert.Equal(HttpStatusCode.NoContent, Post("Management/HealthHeartbeat?system=MeetingPlatform", service.ManagementKey).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, Post("Management/HealthHeartbeat?system=NewStockSchedule", service.ManagementKey).StatusCode);
            var missing = Get("Management/HealthCheck", null);
            // Two of the three heartbeats are not enough. HealthCheck answers 503 until
            // CleanupRoomSchedule also reports within the 15-minute window of HealthStatus.
            Assert.Equal(HttpStatusCode.ServiceUnavailable, missing.StatusCode);

            Assert.Equal(HttpStatusCode.NoContent, Post("Management/HealthHeartbeat?system=CleanupRoomSchedule", service.ManagementKey).StatusCode);

            var status = Json(Get("Management/HealthCheck", null));
            Assert.True((bool)status["OverallStatus"]);
            Assert.True((bool)status["DatabaseConnectivity"]);
        }

        [Fact]
        public void Authorization_RefusesMissingAndUnknownKeysAndHidesOtherCustomersMeetings()
        {
            AssertError(Get("VMR/ListMeetings", null), HttpStatusCode.Unauthorized, "ERR#01");
            AssertError(Get("VMR/ListMeetings", "unknown-key"), HttpStatusCode.Unauthorized, "ERR#01");
            var meeting = CreateMeeting(NewCustomer(), "auth-1", DateTime.Now);

            // Another customer's meeting answers 404 ERR#06, the same as an Id that does not
            // exist.
            AssertError(Get("VMR/RequestMeeting?Id=" + meeting["Id"], NewCustomer()), HttpStatusCode.NotFound, "ERR#06");
        }

        [Fact]
        public void MeetingValidation_RefusesBadOrdersAndUpdatesAfterTheStart()
        {
            string key = NewCustomer(rooms: 1);
            var meeting = CreateMeeting(key, "valid-1", DateTime.Now.AddMinutes(-1));
            // Both participants share one ReferenceNo, which makes CreateMeeting answer 409
            // ERR#03.
            var participants = new[] { new { Name = "A", IsHost = true, ReferenceNo = "same" }, new { Name = "B", IsHost = false, ReferenceNo = "same" } };

            // Expected answers by case: a reused meeting ReferenceNo gives 409 ERR#02, a duplicate
            // participant reference 409 ERR#03, no host 400 ERR#04, and no Title 400 ERR#05.
            AssertError(Post("VMR/CreateMeeting", key, Order("valid-1", DateTime.Now)), HttpStatusCode.Conflict, "ERR#02");
            AssertError(Post("VMR/CreateMeeting", key, new { Title = "t", NotBefore = DateTime.Now, Participants = participants }), HttpStatusCode.Conflict, "ERR#03");
            AssertError(Post("VMR/CreateMeeting", key, new { Title = "t", NotBefore = DateTime.Now, Participants = new[] { new { Name = "B", IsHost = false } } }),
                HttpStatusCode.BadRequest, "ERR#04");
            AssertError(Post("VMR/CreateMeeting", key, new { NotBefore = DateTime.Now, Participants = new[] { new { Name = "A", IsHost = true } } }),
                HttpStatusCode.BadRequest, "ERR#05");

            // After a participant joins, the meeting can no longer be updated and the update
            // answers 409 ERR#08.
            Get(JoinLink(meeting, 0), null);
            AssertError(Post("VMR/UpdateMeeting", key, Order("valid-1", DateTime.Now)), HttpStatusCode.Conflict, "ERR#08");
        }
    }
}
