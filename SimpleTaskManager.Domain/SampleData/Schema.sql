-- The tables of EFDbContext's model, for SQLite. Text compares without case, as on SQL Server;
-- deleting a task deletes its project row, hours, reports, group and requirement links.
CREATE TABLE Users (
    UserID integer PRIMARY KEY AUTOINCREMENT,
    Login text NOT NULL COLLATE NOCASE,
    Password text NOT NULL COLLATE NOCASE,
    RoleRep integer NOT NULL,
    Role integer NOT NULL,
    FirstName text NOT NULL COLLATE NOCASE,
    LastName text NOT NULL COLLATE NOCASE,
    Address text NOT NULL COLLATE NOCASE,
    City text NOT NULL COLLATE NOCASE,
    Country text NOT NULL COLLATE NOCASE,
    ZIP text NOT NULL COLLATE NOCASE,
    Email text NOT NULL COLLATE NOCASE,
    Phone text NULL COLLATE NOCASE,
    Position text NOT NULL COLLATE NOCASE,
    PersonalIdentifier text NOT NULL COLLATE NOCASE,
    DateOfBirth datetime NOT NULL,
    CreationDate datetime NOT NULL,
    StatusRep integer NOT NULL,
    Status integer NOT NULL);
CREATE TABLE Tasks (
    TaskID integer PRIMARY KEY AUTOINCREMENT,
    Name text NOT NULL COLLATE NOCASE,
    LeaderId integer NULL,
    GroupSize integer NOT NULL,
    StartDate datetime NOT NULL,
    EndDate datetime NOT NULL,
    StatusRep integer NOT NULL,
    Status integer NOT NULL,
    Rating integer NOT NULL,
    Description text NULL COLLATE NOCASE,
    ParentTask_TaskID integer NULL);
CREATE TABLE Projects (
    ProjectID integer PRIMARY KEY AUTOINCREMENT,
    MainTask_TaskID integer NULL REFERENCES Tasks ON DELETE CASCADE);
CREATE TABLE Skills (
    SkillID integer PRIMARY KEY AUTOINCREMENT,
    Name text NULL COLLATE NOCASE);
CREATE TABLE User_Skill (
    User_SkillID integer PRIMARY KEY AUTOINCREMENT,
    UserId integer NOT NULL,
    SkillId integer NOT NULL REFERENCES Skills ON DELETE CASCADE,
    Rating integer NOT NULL,
    ApprovedById integer NULL);
CREATE TABLE WorkingHoursEntries (
    WorkingHoursEntryID integer PRIMARY KEY AUTOINCREMENT,
    UserID integer NOT NULL,
    TaskID integer NOT NULL REFERENCES Tasks ON DELETE CASCADE,
    Date datetime NOT NULL,
    Hours integer NOT NULL);
CREATE TABLE ReportHeaders (
    ReportHeaderID integer PRIMARY KEY AUTOINCREMENT,
    Name text NOT NULL COLLATE NOCASE,
    CreationDate datetime NOT NULL,
    CreatedById integer NOT NULL,
    ApprovedById integer NULL,
    Task_TaskID integer NULL REFERENCES Tasks ON DELETE CASCADE);
CREATE TABLE ReportDetails (
    ReportDetailID integer PRIMARY KEY REFERENCES ReportHeaders ON DELETE CASCADE,
    FileName text NULL COLLATE NOCASE,
    Data blob NULL,
    ContentType text NULL COLLATE NOCASE);
CREATE TABLE TaskUserGroup (
    TaskId integer NOT NULL REFERENCES Tasks ON DELETE CASCADE,
    UserId integer NOT NULL REFERENCES Users ON DELETE CASCADE,
    PRIMARY KEY (TaskId, UserId));
CREATE TABLE TaskRequirements (
    RequirerId integer NOT NULL REFERENCES Tasks ON DELETE CASCADE,
    RequiredId integer NOT NULL REFERENCES Tasks ON DELETE CASCADE,
    PRIMARY KEY (RequirerId, RequiredId));
