/*
 * Exposes HTTP actions that let an authenticated customer create, read, list, update, close and
 * soft-delete video meetings and their participants, plus an unauthenticated redirect that sends a
 * participant into a conference room. Every customer-facing action first resolves the caller's
 * Customer from the request and filters all meeting queries by that customer and by Deleted ==
 * false. Meeting titles and participant names are stored encrypted, each keyed by its owner's id,
 * and are decrypted only on the way out. A room is taken from a stock pool only when the first
 * participant follows the redirect link, and after that the meeting can no longer be updated.
 * Closing only flags the assigned room for deletion, and deleting first closes the meeting and
 * then sets its Deleted flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Serilog;
using Newtonsoft.Json;
using System.Data.Entity;
using Ralvivia.PEXIP.Api.DB;
using System.Data.SqlClient;
using Ralvivia.PEXIP.Api.Util;
using Ralvivia.PEXIP.Api.Models;
using Ralvivia.PEXIP.Api.Security;
using System.Globalization;

namespace Ralvivia.PEXIP.Api.Controllers
{
    public class VMRController : ApiController
    {
        /// <summary>
        /// One context per controller instance, shared by every action in the request. Nested calls
        /// such as DeleteMeeting to CloseMeeting or RequestMeetingByReferenceNo to RequestMeeting
        /// reuse it, so entities loaded earlier stay tracked. Dispose releases it.
        /// </summary>
        private ApiDBContext db = new ApiDBContext();

        [HttpPost]
        public Meeting CreateMeeting(MeetingOrder input)
        {
            // Authorization runs before anything else and yields the customer whose Id scopes
            // every later query.
            Customer c = ApiSecurityHelper.CheckRequestAuthorization(Request);
            Log.Verbose("CreateMeeting called for " + c.Code);
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }


            // The checks run in this order: model binding errors give 400 ERR#05, a clashing
            // meeting reference gives 409 ERR#02, and duplicate participant references or a
            // missing host give 409 ERR#03 or 400 ERR#04. Guid.Empty is passed because the new
            // meeting has no id to exclude yet.
            ValidateModelAndThrow(c);
            ValidateReferenceNoUnique(input.ReferenceNo, c, Guid.Empty);
            ValidateParticipants(c, input.Participants.ToList<IParticipantBase>(), Guid.Empty);

            //New meeting
            var meetingModel = new Meeting(input, c);
            // Attach puts the existing customer into the context as unchanged, so SaveChanges
            // links the meeting to it instead of inserting a second customer row.
            db.Customers.Attach(meetingModel.Customer);
            db.Meetings.Add(meetingModel);
            db.SaveChanges();

            // Decrypting after SaveChanges keeps the stored columns encrypted while the returned
            // object carries readable values.
            meetingModel.Decrypt();
            return meetingModel;
        }

        [HttpGet]
        public Meeting RequestMeeting(string Id)
        {
            
            Customer c = ApiSecurityHelper.CheckRequestAuthorization(Request);
            // Guid.Parse throws on a malformed id, so such a request fails before any database
            // lookup.
            var MeetingId = Guid.Parse(Id);

            Log.Verbose("RequestMeeting called for customer " + c.Code + ", meetingid " + Id);
            // The customer and Deleted filters make a meeting owned by another customer, or a
            // soft-deleted one, look the same as a missing one: 404 ERR#06.
            var meetingModel = db.Meetings
                .Include(b => b.Participants)
                .Where(m => m.Id == MeetingId && m.Customer.Id == c.Id && m.Deleted == false).FirstOrDefault();
            if (meetingModel != null)
            {
                // Encrypted fields are stripped from the loaded entity before it is serialized
                // back to the caller.
                meetingModel.RemoveEncryptedFields();
                return meetingModel;
            }
            
            throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.NotFound, "ERR#06", 
                "The requested item was not found for this account or has been deleted!");
        }

        [HttpGet]
        public MeetingRow[] ListMeetings()
        {
            //Get Customer ID
            Customer c = ApiSecurityHelper.CheckRequestAuthorization(Request);

            Log.Verbose("ListMeetings called for customer " + c.Code);

            var meetings = db.Meetings
                .Include(b => b.Participants)
                .Where(m => m.Customer.Id == c.Id && m.Deleted == false);

            // The projection runs inside the query, so only the id, reference, creation date and
            // start time of each meeting are read and returned.
            return meetings.Select(m => new MeetingRow()
            {
                Id = m.Id,
                ReferenceNo = m.ReferenceNo,
                DateCreated = m.DateCreated,
                NotBefore = m.NotBefore
            }).ToArray();
        }

        [HttpPost]
        public Meeting UpdateMeeting(MeetingUpdate input)
        {
            Customer c = ApiSecurityHelper.CheckRequestAuthorization(Request);

            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            Meeting meetingModel = null;
            
            // The lookup prefers Id and falls back to ReferenceNo. If both are empty, meetingModel
            // stays null and the request ends in 404.
            if (input.Id != Guid.Empty)
            {
                //Update by ID
                meetingModel = db.Meetings
                    .Include(mi => mi.AssignedRoom)
                    .Include(mi => mi.Customer)
                    .Include(mi => mi.Participants)
                    .Where(m => m.Id == input.Id && m.Customer.Id == c.Id && m.Deleted == false).FirstOrDefault();
            }
            else if (!string.IsNullOrEmpty(input.ReferenceNo))
            {
                //Update by reference no
                meetingModel = db.Meetings
                    .Include(mi => mi.AssignedRoom)
                    .Include(mi => mi.Customer)
                    .Include(mi => mi.Participants)
                    .Where(m => m.ReferenceNo == input.ReferenceNo && m.Customer.Id == c.Id && m.Deleted == false).FirstOrDefault();
            }

            if (meetingModel == null)
            {
                throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.NotFound, "ERR#06",
                    "The requested item was not found for this account or has been deleted!");
            }

            ValidateModelAndThrow(c);
            // Passing the found meeting's own Id lets it keep its current reference. For example,
            // updating meeting M with reference "R1" passes, but choosing "R2", already held by
            // another live meeting of the customer, gives 409.
            ValidateReferenceNoUnique(input.ReferenceNo, c, meetingModel.Id);
            ValidateParticipants(c, input.Participants.ToList<IParticipantBase>(), input.Id);

            Log.Verbose($"UpdateMeeting called for customer {c.Code}, meetingid {input.Id}");

            // A meeting with an AssignedRoom has been joined through MeetingRedirect, so edits are
            // refused with 409 ERR#08. This runs after validation, so an invalid payload still
            // reports 400 first.
            if (meetingModel.AssignedRoom != null)
            {
                throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.Conflict, "ERR#08",
                    "Updates are not allowed after a meeting has started!");
            }

            // The title is encrypted with the meeting id as the second argument. MeetingRedirect
            // decrypts it with the same id, so the two must stay paired.
            meetingModel.Title = Encryption.Encrypt(input.Title, meetingModel.Id.ToString());
            meetingModel.ReferenceNo = input.ReferenceNo;
            meetingModel.NotBefore = input.NotBefore;
            meetingModel.NotBeforeRedirect = input.NotBeforeRedirect;
            meetingModel.Template = input.Template;

            // The current participants are copied before the navigation collection is cleared
            // further down, so removals can still be computed from this snapshot.
            var participants = meetingModel.Participants.ToList();
            List<ParticipantUpdate> updatedParticipants = input.Participants.ToList();
            List<Participant> newParticipants = new List<Participant>();
            List<Participant> removedParticipants = new List<Participant>();

            // Each input entry is matched by Id, which must exist or the request gets 404, or else
            // by ReferenceNo, which updates a match or creates a new participant. An entry with
            // neither is rejected with 400 ERR#05. Every kept or created participant goes into
            // newParticipants.
            foreach (var inputParticipant in updatedParticipants)
            {
                if (inputParticipant.Id != Guid.Empty)
                {
                    //Try find an existing participant
                    var dbParticipant = participants.Where(ep => ep.Id == inputParticipant.Id).FirstOrDefault();

                    if (dbParticipant != null)
                    {
                        dbParticipant.ReferenceNo = inputParticipant.ReferenceNo;
                        dbParticipant.IsHost = inputParticipant.IsHost;
                        // The name is encrypted with the participant's own id, the same value
                        // MeetingRedirect passes to Decrypt.
                        dbParticipant.Name = Encryption.Encrypt(inputParticipant.Name, inputParticipant.Id.ToString());
                        newParticipants.Add(dbParticipant);
                    }
                    else
                    {
                        throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.NotFound, "ERR#06",
                        "The requested item was not found for this account or has been deleted! (participant ID)");
                    }
                }
                else if (inputParticipant.ReferenceNo != null)
                {
                    //Try find an existing participant
                    var dbParticipant = participants.Where(ep => ep.ReferenceNo == inputParticipant.ReferenceNo).FirstOrDefault();

                    if (dbParticipant != null)
                    {
                        dbParticipant.ReferenceNo = inputParticipant.ReferenceNo;
                        dbParticipant.IsHost = inputParticipant.IsHost;
                        dbParticipant.Name = Encryption.Encrypt(inputParticipant.Name, dbParticipant.Id.ToString());
                        newParticipants.Add(dbParticipant);
                    }
                    else
                    {
                        //New participant
                        var newPart = new Participant(inputParticipant); //Encryption happens on model creation
                        newParticipants.Add(newPart);
                    }
                }
                else
                {
                    throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.BadRequest, "ERR#05",
                        "The specified payload is invalid! Might be missing a required property or exceed maximum values.");
                }
            }

            //Find removed participants
            removedParticipants = participants.Except(newParticipants).ToList();
            // Existing participants not carried into newParticipants are deleted. For example,
            // with stored {P1, P2} and input {P1 by id, new reference "X"}, newParticipants is
            // {P1, X} and P2 is removed.
            db.Participants.RemoveRange(removedParticipants);

            // Clearing and re-adding makes the meeting's collection hold exactly the input set, in
            // input order, with new participants attached to this meeting.
            meetingModel.Participants.Clear();
            foreach (var newPart in newParticipants)
            {
                meetingModel.Participants.Add(newPart);
            }
            // One SaveChanges commits the meeting fields, participant edits, removals and
            // additions together.
            db.SaveChanges();
            meetingModel.Decrypt();
            return meetingModel;
        }

        [HttpPost]
        public void CloseMeeting(string Id)
        {
            // The id is parsed before authorization, so a malformed id throws even before
            // credentials are checked.
            Guid meetingId = Guid.Parse(Id);
            Customer c = ApiSecurityHelper.CheckRequestAuthorization(Request);
            Log.Verbose("CloseMeeting called for customer " + c.Code + ", meetingid " + Id);

            var meeting = db.Meetings
                .Include(m => m.AssignedRoom)
                .Where(m => m.Id == meetingId && m.Customer.Id == c.Id && m.Deleted == false).FirstOrDefault();

            if (meeting != null)
            {
                Log.Verbose("CloseMeeting: meetingid " + Id + " was found");

                // There are three outcomes: no room means nothing changes; an unflagged room gets
                // MarkForDeletion set and saved; an already flagged room is left alone. The
                // meeting row itself is never modified here.
                if (meeting.AssignedRoom != null)
                {
                    if (!meeting.AssignedRoom.MarkForDeletion)
                    {
                        Log.Information($"CloseMeeting: meetingid {Id} does have room {meeting.AssignedRoom.Id} assigned. Marking it ready for deletion!");
                        meeting.AssignedRoom.MarkForDeletion = true;
                        db.SaveChanges();
                    }
                    else
                    {
                        //Room has already been marked for deletion on PEXIP, cleanup automation will pick it up and mark it for availability
                        Log.Information($"CloseMeeting: meetingid {Id} does have room {meeting.AssignedRoom.Id} assigned BUT it has already been marked for deletion, nothing done!");
                    }
                }
                else
                {
                    Log.Information("CloseMeeting: meetingid " + Id + " did not have an assigned room, nothing done!");
                }
            }
            else
            {
                //Call for no meeting details!
                Log.Verbose("CloseMeeting: meetingid " + Id + " was not found for customer, could have been deleted!");
                // A missing, foreign or soft-deleted meeting gives 404. DeleteMeeting relies on
                // this to stop before marking anything.
                throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.NotFound, "ERR#06",
                    "The requested item was not found for this account or has been deleted!");
            }
        }

        [HttpPost]
        public void DeleteMeeting(string Id)
        {
            Guid meetingId = Guid.Parse(Id);
            Customer c = ApiSecurityHelper.CheckRequestAuthorization(Request);
            // CloseMeeting below repeats authorization and the lookup and throws 404 when the
            // meeting is missing, so the Deleted flag is set only after any assigned room has been
            // flagged.
            Log.Verbose("DeleteMeeting called for customer " + c.Code + ", meetingid " + Id);

            //Close meeting first
            CloseMeeting(Id);

            //Mark it as deleted after closure
            var meeting = db.Meetings
                .Where(m => m.Id == meetingId && m.Customer.Id == c.Id && m.Deleted == false)
                .FirstOrDefault();

            if (meeting != null)
            {
                Log.Verbose("DeleteMeeting: meetingid " + Id + " was found for customer, Marking it as Deleted!");
                // This is a soft delete. Every query in this controller filters Deleted == false,
                // so the meeting disappears from all actions while its row stays.
                meeting.Deleted = true;
                db.SaveChanges();
            }
            else
            {
                //Call for no meeting details!
                throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.NotFound, "ERR#06",
                    "The requested item was not found for this account or has been deleted!");
            }
        }

        [HttpGet]
        public HttpResponseMessage MeetingRedirect(string key)
        {
            //Key is in fact the participant ID, not a meeting ID

            Guid participantId = Guid.Parse(key);

            // The participant is found by key alone, with no customer filter, because this link is
            // followed by the participant rather than by an authenticated customer. Meeting, room
            // and customer are loaded together for the steps below.
            var participant = db.Participants
                .Include(r => r.Meeting.AssignedRoom)
                .Include(b => b.Meeting.Customer)
                .Where(pi => pi.Id == participantId).FirstOrDefault();

            if (participant == null)
            {
                throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.NotFound, "ERR#06",
                    "The requested item was not found for this account or has been deleted!");
            }

            // A soft-deleted meeting yields 404 even though its participant row still exists.
            if (participant.Meeting.Deleted)
            {
                //Probably sufficent in the submeetingObj. but we do a last check here
                throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.NotFound, "ERR#06",
                    "The requested item was not found for this account or has been deleted!");
            }

            //Templates not yet implemented!
            DateTime notbefore = participant.Meeting.NotBefore;
            // Um 1.su fundina virk, hafa þeir hæft 2 tímum fyrr
            var title = Encryption.Decrypt(participant.Meeting.Title, participant.Meeting.Id.ToString());
            // For one fixed customer code, and a title containing a fixed word (both compared in
            // lower case), the start gate opens 120 minutes early for hosts and guests alike. For
            // example, a NotBefore of 10:00 becomes 08:00.
            if (title.ToLower().Contains("rýni") && participant.Meeting.Customer.Code.ToLower() == "virk")
            {               
                notbefore = notbefore.AddMinutes(-120);
                if (participant.IsHost)
                {
                    Log.Verbose("Title " + title + ", meetingID " + participant.Meeting.Id.ToString() + ", host " + participant.Name);
                }
                else
                {
                    Log.Verbose("Title " + title + ", meetingID " + participant.Meeting.Id.ToString());
                }
            }
            else
            {
                Log.Verbose("Title inniheldur ekki rýni " + title + ", meetingID " + participant.Meeting.Id.ToString());
            }

            // The gate compares server local time with the possibly shifted start. An early
            // arrival gets either a plain HTML notice or a 307 to NotBeforeRedirect, and no room
            // is taken.
            if (DateTime.Now < notbefore)
            {
                if (string.IsNullOrEmpty(participant.Meeting.NotBeforeRedirect))
                {
                    var result = new HttpResponseMessage(HttpStatusCode.OK);
                    // The time uses the invariant culture, giving a two-digit day, English
                    // abbreviated month, four-digit year and 24-hour time.
                    result.Content = new StringContent("<body>Fundurinn getur ekki hafist fyrr en " + notbefore.ToString("dd MMM yyyy HH:mm", CultureInfo.InvariantCulture) + " </body>");
                    result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/html");
                    return result;
                }
                else
                {
                    var response = Request.CreateResponse(HttpStatusCode.TemporaryRedirect);
                    // new Uri throws on a relative or malformed NotBeforeRedirect value.
                    response.Headers.Location = new Uri(participant.Meeting.NotBeforeRedirect);
                    return response;
                }
            }

            //DEFAULT dress
            string DefaultTheme = participant.Meeting.Customer.DefaultView;
            // Customer settings are turned into the forms the JSON below uses: chat as a quoted
            // "yes" or "no", overlay text as an unquoted 1 or 0, and a tag made of a fixed prefix
            // and the customer code.
            string EnableChat = participant.Meeting.Customer.EnableChat ? "yes" : "no";
            string EnableOverlayText = participant.Meeting.Customer.EnableOverlayText ? "1" : "0";
            string tag = "Persephone-" + participant.Meeting.Customer.Code;

           
  
            int MaxCallrateIn = participant.Meeting.Customer.MaxCallRateIncoming;
            int MaxCallrateOut = participant.Meeting.Customer.MaxCallRateOutgoing;

            // newroom ends up either freshly taken from the pool or equal to the meeting's
            // existing AssignedRoom.
            StockRoom newroom = null;

            //Create new conference if required or 
            if (participant.Meeting.AssignedRoom == null)
            //Update meeting details if this is the first participant joining and room is not yet assigned
            {
                //This has to be the easiest way of doing this with Entity Framework & SQL Server :-/
                newroom = db.Database.SqlQuery<StockRoom>(
                    "GetNextRoom @MeetingId",
                    new SqlParameter("@MeetingId", participant.Meeting.Id)).FirstOrDefault();

                // The stored procedure GetNextRoom is called with the meeting id, and the first
                // row it returns, if any, is mapped to a StockRoom. No row means 503 ERR#07.
                if (newroom == null)
                {
                    throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.ServiceUnavailable, "ERR#07", "There are no available rooms at the moment for this account!");
                }

                string postjson = string.Empty;
                // The JSON is built by concatenation. For the one customer code it also carries
                // max_callrate_in and max_callrate_out as unquoted numbers, for example
                // {"ivr_theme": {"name": "T"}, "enable_chat": "yes", "enable_overlay_text": 1,
                // "tag": "...", "max_callrate_in": 2048, ...}.
                if (participant.Meeting.Customer.Code.ToLower() == "virk")
                {
                    postjson = "{ \"ivr_theme\" : {\"name\": \"" + DefaultTheme + "\"}, \"enable_chat\": \"" + EnableChat + "\", \"enable_overlay_text\": " + EnableOverlayText + ", \"tag\": \"" + tag + "\", \"max_callrate_in\": " + MaxCallrateIn + ", \"max_callrate_out\": " + MaxCallrateOut + "}";
                }
                else
                {
                    postjson = "{ \"ivr_theme\" : {\"name\": \"" + DefaultTheme + "\"}, \"enable_chat\": \"" + EnableChat + "\", \"enable_overlay_text\": " + EnableOverlayText + ", \"tag\": \"" + tag + "\"}";
                }

                // The room's conference settings are pushed through PEXIPService using the same
                // context, and only on first join. Later joins reuse the room as already
                // configured.
                PEXIPService.UpdateConferenceDetails(postjson, newroom, db);
            }
            else
            {
                //Meeting has already been assigned a room
                newroom = participant.Meeting.AssignedRoom;
            }

            string url;
            // Hosts and guests get different room URLs.
            if (participant.IsHost)
            {
                url = newroom.MeetingHostUrl;
            }
            else
            {
                url = newroom.MeetingGuestUrl;
            }

            string Name = Encryption.Decrypt(participant.Name, participant.Id.ToString());
            // The [NAME] placeholder is replaced with the escaped, decrypted participant name, so
            // "A B" becomes "A%20B". A null name becomes an empty string.
            url = url.Replace("[NAME]", Uri.EscapeDataString(Name ?? string.Empty));

            // The participant's browser is sent to the room with 307 Temporary Redirect.
            var responseNew = Request.CreateResponse(HttpStatusCode.TemporaryRedirect);
            responseNew.Headers.Location = new Uri(url);
            return responseNew;
        }

        #region Helpers

        /// <summary>
        /// The three reference-number actions each authorize, turn the reference into a meeting id,
        /// and then hand off to the id-based action, which authorizes again and repeats the lookup.
        /// </summary>
        [HttpGet]
        public Meeting RequestMeetingByReferenceNo(string referenceNo)
        {
            Customer c = ApiSecurityHelper.CheckRequestAuthorization(Request);
            Log.Verbose("RequestMeetingByReferenceNo called for customer " + c.Code + ", meetingid " + referenceNo);

            var meetingId = GetMeetingIDByReferenceNo(referenceNo, c);

            return RequestMeeting(meetingId.ToString());
        }

        [HttpPost]
        public void CloseMeetingByReferenceNo(string referenceNo)
        {
            Customer c = ApiSecurityHelper.CheckRequestAuthorization(Request);
            Log.Verbose("CloseMeetingByReferenceNo called for customer " + c.Code + ", meetingid " + referenceNo);

            var meetingId = GetMeetingIDByReferenceNo(referenceNo, c);

            CloseMeeting(meetingId.ToString());
        }

        [HttpPost]
        public void DeleteMeetingByReferenceNo(string referenceNo)
        {
            Customer c = ApiSecurityHelper.CheckRequestAuthorization(Request);
            Log.Verbose("DeleteMeetingByReferenceNo called for customer " + c.Code + ", meetingid " + referenceNo);

            var meetingId = GetMeetingIDByReferenceNo(referenceNo, c);

            DeleteMeeting(meetingId.ToString());
        }
        #endregion

        #region Private methods

        /// <summary>
        /// This returns the id of the first live meeting of this customer with the given reference.
        /// If there is none, the request ends with 404 ERR#06.
        /// </summary>
        private Guid GetMeetingIDByReferenceNo(string referenceNo, Customer c)
        {
            Guid meetingId;
            var meeting = db.Meetings
            .Where(m => m.ReferenceNo == referenceNo && m.Customer.Id == c.Id && m.Deleted == false)
            .FirstOrDefault();
            if (meeting != null)
            {
                meetingId = meeting.Id;
            }
            else
            {
                throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.NotFound, "ERR#06",
                "The requested item was not found for this account or has been deleted!");
            }

            return meetingId;
        }

        /// <summary>
        /// meetingId is used only in log lines. Participants with empty references are ignored by
        /// the duplicate check, so any number of them may coexist.
        /// </summary>
        private void ValidateParticipants(Customer c, List<IParticipantBase> participants, Guid meetingId)
        {
            Log.Verbose($"ValidateParticipants called for customer {c.Code}, meetingid {meetingId}");

            bool hostFound = false;

            //Find duplicate reference ids
            if (participants
                    .Where(h => !string.IsNullOrEmpty(h.ReferenceNo))
                    .GroupBy(x => x.ReferenceNo) //Wee nee normalized data
                    .Any(g => g.Count() > 1))
            {
                // For example, references "A", "A" and "B" form group "A" with count 2, which
                // gives 409. References "A", "" and "" pass this check.
                throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.Conflict, "ERR#03",
                    "A specified participant ReferenceId exists as a duplicate! (duplicate in current set)");
            }
            
            foreach (var part in participants)
            {
                if (part.IsHost)
                {
                    hostFound = true;
                }
            }

            // An empty list, or one with no IsHost entry, is rejected with 400 ERR#04. Hosts are
            // only required, not counted.
            if (!hostFound)
            {
                throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.BadRequest, "ERR#04",
                "At least one participant must be specified as host!");
            }

            Log.Verbose($"ValidateParticipants successful for customer {c.Code}, meetingid {meetingId}");
        }

        /// <summary>
        /// The individual binding errors are joined with "; " into the warning log, while the
        /// client only gets the generic ERR#05 message.
        /// </summary>
        private void ValidateModelAndThrow(Customer c)
        {
            if (!ModelState.IsValid)
            {
                string s = string.Join("; ", ModelState.Values
                                .SelectMany(x => x.Errors)
                                .Select(x => x.ErrorMessage));

                Log.Warning("Invalid model state for " + c.Code +" : " + s);

                throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.BadRequest, "ERR#05",
                    "The specified payload is invalid! Might be missing a required property or exceed maximum values.");
            }
        }

        /// <summary>
        /// An empty or null reference skips the check. Otherwise, any other live meeting of the
        /// customer with the same reference gives 409 ERR#02, and meetingId excludes the meeting
        /// being updated.
        /// </summary>
        private void ValidateReferenceNoUnique(string referenceNo, Customer c, Guid meetingId)
        {
            if (!string.IsNullOrEmpty(referenceNo))
            {
                //Reference No already exists
                var existing = db.Meetings
                    .Where(m => m.Customer.Id == c.Id && m.Deleted == false && m.ReferenceNo == referenceNo && m.Id != meetingId).FirstOrDefault();

                if (existing != null)
                {
                    throw ErrorHandling.ExitAndShowError(Request, HttpStatusCode.Conflict, "ERR#02",
                    "The specified meeting ReferenceId already exists!");
                }
            }
        }
        #endregion

        /// <summary>
        /// The context is disposed only on an explicit dispose, before the base controller cleans
        /// up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
