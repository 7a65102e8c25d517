-- The database schema of ApiDBContext (the tables Entity Framework maps from the models) and the
-- GetNextRoom procedure of migration V0.1-02. Run it on a new, empty database before the
-- service's first request: the project has a migrations Configuration, so Entity Framework
-- creates no tables itself.
CREATE TABLE [dbo].[Customers] (
    [Id] [int] NOT NULL IDENTITY,
    [Code] [nvarchar](20) NOT NULL,
    [ApiKey] [nvarchar](255) NOT NULL,
    [ManagementAPI] [bit] NOT NULL,
    [RoomPoolSize] [int] NOT NULL,
    [DefaultView] [nvarchar](max),
    [EnableChat] [bit] NOT NULL,
    [EnableOverlayText] [bit] NOT NULL,
    [MaxCallRateIncoming] [int] NOT NULL,
    [MaxCallRateOutgoing] [int] NOT NULL,
    CONSTRAINT [PK_dbo.Customers] PRIMARY KEY ([Id])
)
CREATE UNIQUE INDEX [IX_ApiKey] ON [dbo].[Customers]([ApiKey])
CREATE TABLE [dbo].[Meetings] (
    [Id] [uniqueidentifier] NOT NULL,
    [ReferenceNo] [nvarchar](100),
    [Title] [nvarchar](max) NOT NULL,
    [Template] [nvarchar](100),
    [NotBefore] [datetime] NOT NULL,
    [NotBeforeRedirect] [nvarchar](400),
    [Deleted] [bit] NOT NULL,
    [DateCreated] [datetime] NOT NULL,
    [Customer_Id] [int] NOT NULL,
    CONSTRAINT [PK_dbo.Meetings] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_dbo.Meetings_dbo.Customers_Customer_Id] FOREIGN KEY ([Customer_Id]) REFERENCES [dbo].[Customers] ([Id]) ON DELETE CASCADE
)
CREATE INDEX [IX_ReferenceNo] ON [dbo].[Meetings]([ReferenceNo])
CREATE INDEX [IX_Customer_Id] ON [dbo].[Meetings]([Customer_Id])
CREATE TABLE [dbo].[Participants] (
    [Id] [uniqueidentifier] NOT NULL,
    [Name] [nvarchar](max) NOT NULL,
    [ReferenceNo] [nvarchar](100),
    [IsHost] [bit] NOT NULL,
    [Meeting_Id] [uniqueidentifier] NOT NULL,
    CONSTRAINT [PK_dbo.Participants] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_dbo.Participants_dbo.Meetings_Meeting_Id] FOREIGN KEY ([Meeting_Id]) REFERENCES [dbo].[Meetings] ([Id]) ON DELETE CASCADE
)
CREATE INDEX [IX_ReferenceNo] ON [dbo].[Participants]([ReferenceNo])
CREATE INDEX [IX_Meeting_Id] ON [dbo].[Participants]([Meeting_Id])
CREATE TABLE [dbo].[RoomStock] (
    [Id] [uniqueidentifier] NOT NULL,
    [ManagementHost] [nvarchar](255) NOT NULL,
    [ResourceUrl] [nvarchar](255) NOT NULL,
    [MeetingHostUrl] [nvarchar](255) NOT NULL,
    [MeetingGuestUrl] [nvarchar](255) NOT NULL,
    [AssignmentTime] [datetime],
    [MarkForDeletion] [bit] NOT NULL,
    [Deleted] [bit] NOT NULL,
    [DateCreated] [datetime] NOT NULL,
    [Customer_Id] [int] NOT NULL,
    [AssignedMeeting_Id] [uniqueidentifier],
    CONSTRAINT [PK_dbo.RoomStock] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_dbo.RoomStock_dbo.Customers_Customer_Id] FOREIGN KEY ([Customer_Id]) REFERENCES [dbo].[Customers] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_dbo.RoomStock_dbo.Meetings_AssignedMeeting_Id] FOREIGN KEY ([AssignedMeeting_Id]) REFERENCES [dbo].[Meetings] ([Id])
)
CREATE INDEX [IX_Customer_Id] ON [dbo].[RoomStock]([Customer_Id])
CREATE INDEX [IX_AssignedMeeting_Id] ON [dbo].[RoomStock]([AssignedMeeting_Id])
CREATE TABLE [dbo].[HealthStatus] (
    [Id] [uniqueidentifier] NOT NULL,
    [LastMeetingPlatformHeartbeet] [datetime],
    [LatestNewStockScheduleHeartbeet] [datetime],
    [LatestCleanupRoomScheduleHeartbeet] [datetime],
    [DateCreated] [datetime] NOT NULL,
    CONSTRAINT [PK_dbo.HealthStatus] PRIMARY KEY ([Id])
)
CREATE TABLE [dbo].[PEXIPConfig] (
    [Id] [uniqueidentifier] NOT NULL,
    [Username] [nvarchar](max) NOT NULL,
    [Password] [nvarchar](max) NOT NULL,
    CONSTRAINT [PK_dbo.PEXIPConfig] PRIMARY KEY ([Id])
)
GO
CREATE PROCEDURE [dbo].[GetNextRoom]
    @MeetingId [uniqueidentifier]
AS
BEGIN
	declare @customerID int
	Set @customerID  = (Select top 1 customer_id from Meetings where Id = @MeetingId)
    Update RoomStock Set AssignedMeeting_Id = @MeetingId, AssignmentTime = GetDate() where Id = (Select top 1 Id from RoomStock  with (updlock, readpast, rowlock)  where Customer_Id = @customerID  and Deleted = 0 and MarkForDeletion = 0 and isnull(AssignedMeeting_Id,'00000000-0000-0000-0000-000000000000') = '00000000-0000-0000-0000-000000000000')
    Select * from RoomStock where AssignedMeeting_Id = @MeetingId --Skilar tómu ef það var ekkert herbergi til 
END
GO
