/*
 * Creates the GetNextRoom stored procedure, which assigns one free RoomStock row to a meeting and
 * returns every row assigned to that meeting.
 */
namespace Ralvivia.PEXIP.Api.EntitiesMigrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class V0102 : DbMigration
    {
        public override void Up()
        {
            // The updlock and readpast hints make concurrent calls skip rooms another call has
            // locked, so one room is not claimed twice. An unknown meeting id leaves the customer
            // id null, so no room is assigned.
            CreateStoredProcedure(
                "GetNextRoom",
                p => new
                    {
                        MeetingId = p.Guid(),
                    },
                body:
                    @"
	declare @customerID int
	Set @customerID  = (Select top 1 customer_id from Meetings where Id = @MeetingId)
    Update RoomStock Set AssignedMeeting_Id = @MeetingId, AssignmentTime = GetDate() where Id = (Select top 1 Id from RoomStock  with (updlock, readpast, rowlock)  where Customer_Id = @customerID  and Deleted = 0 and MarkForDeletion = 0 and isnull(AssignedMeeting_Id,'00000000-0000-0000-0000-000000000000') = '00000000-0000-0000-0000-000000000000')
    Select * from RoomStock where AssignedMeeting_Id = @MeetingId --Skilar tómu ef það var ekkert herbergi til 
");
            
        }
        
        public override void Down()
        {
            DropStoredProcedure("GetNextRoom");
        }
    }
}
