-- Gen3 database schema (SQL Server). Tables and columns in the order of the SchemaTable* enums of the database service
-- (the code reads "tbl.*" by position and counts the columns); types from the data contracts that carry them.
-- The SQL Server stand-in (stubs/SqlServer) loads this file into SQLite at start.

CREATE TABLE Roles (
    RoleID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(100) NOT NULL UNIQUE,
    Active bit NOT NULL DEFAULT 1,
    Description nvarchar(500) NULL
);

CREATE TABLE Users (
    UserID int IDENTITY(1,1) PRIMARY KEY,
    RoleID int NOT NULL REFERENCES Roles (RoleID),
    Name nvarchar(100) NOT NULL UNIQUE,
    Password nvarchar(255) NULL,
    Email nvarchar(255) NULL,
    Active bit NOT NULL DEFAULT 1,
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    UpdatedDate datetime NOT NULL DEFAULT GETDATE(),
    DisplayName nvarchar(255) NULL
);

CREATE TABLE Assays (
    AssayID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(255) NOT NULL UNIQUE,
    Title nvarchar(255) NULL,
    Description nvarchar(max) NULL,
    Ivd bit NOT NULL DEFAULT 0,
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    Active bit NOT NULL DEFAULT 1,
    RunCreationURL nvarchar(1000) NULL,
    Version nvarchar(50) NULL,
    VersionCardLower nvarchar(50) NULL,
    VersionCardUpper nvarchar(50) NULL
);

CREATE TABLE Privileges (
    PrivilegeID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(100) NOT NULL UNIQUE,
    Active bit NOT NULL DEFAULT 1,
    Description nvarchar(500) NULL,
    AssayID int NULL REFERENCES Assays (AssayID)
);

CREATE TABLE UserPrivileges (
    UserPrivilegeID int IDENTITY(1,1) PRIMARY KEY,
    UserID int NOT NULL REFERENCES Users (UserID),
    PrivilegeID int NOT NULL REFERENCES Privileges (PrivilegeID)
);

CREATE TABLE RolePrivileges (
    RolePrivilegeID int IDENTITY(1,1) PRIMARY KEY,
    RoleID int NOT NULL REFERENCES Roles (RoleID),
    PrivilegeID int NOT NULL REFERENCES Privileges (PrivilegeID)
);

CREATE TABLE FileTypes (
    FileTypeID int IDENTITY(1,1) PRIMARY KEY,
    Type nvarchar(50) NOT NULL UNIQUE,
    Description nvarchar(255) NULL
);

CREATE TABLE Documents (
    DocumentID int IDENTITY(1,1) PRIMARY KEY,
    DocumentGUID uniqueidentifier ROWGUIDCOL NOT NULL UNIQUE DEFAULT NEWID(),
    Content varbinary(max) FILESTREAM NULL,
    DocumentName nvarchar(255) NOT NULL,
    FileTypeID int NOT NULL REFERENCES FileTypes (FileTypeID)
);

CREATE TABLE Codesets (
    CodesetID int IDENTITY(1,1) PRIMARY KEY,
    AssayID int NULL REFERENCES Assays (AssayID),
    Name nvarchar(255) NOT NULL,
    DataResolution int NULL,
    Active bit NOT NULL DEFAULT 1,
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    UpdatedDate datetime NOT NULL DEFAULT GETDATE(),
    Version nvarchar(50) NULL,
    DocumentID int NULL REFERENCES Documents (DocumentID)
);

CREATE TABLE AssayAttributes (
    AssayAttributeID int IDENTITY(1,1) PRIMARY KEY,
    AttributeName nvarchar(255) NOT NULL,
    DisplayName nvarchar(255) NULL,
    AssayID int NOT NULL REFERENCES Assays (AssayID)
);

CREATE TABLE AssayAttributeValues (
    AssayAttributeValueID int IDENTITY(1,1) PRIMARY KEY,
    AttributeValue nvarchar(255) NOT NULL,
    DisplayValue nvarchar(255) NULL,
    AssayAttributeID int NOT NULL REFERENCES AssayAttributes (AssayAttributeID)
);

CREATE TABLE StatusTypes (
    StatusTypeID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(100) NOT NULL UNIQUE,
    Description nvarchar(255) NULL
);

CREATE TABLE InstrumentTypes (
    InstrumentTypeID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(100) NOT NULL UNIQUE
);

CREATE TABLE Instruments (
    InstrumentID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(100) NOT NULL,
    Active bit NOT NULL DEFAULT 1,
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    UpdatedDate datetime NOT NULL DEFAULT GETDATE(),
    InstrumentTypeID int NULL REFERENCES InstrumentTypes (InstrumentTypeID),
    SerialNumber nvarchar(100) NULL
);

CREATE TABLE ConsumableTypes (
    ConsumableTypeID int IDENTITY(1,1) PRIMARY KEY,
    Type nvarchar(100) NOT NULL,
    Description nvarchar(255) NULL,
    ProductCode int NULL
);

CREATE TABLE Consumables (
    ConsumableID int IDENTITY(1,1) PRIMARY KEY,
    Barcode nvarchar(255) NOT NULL,
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    UpdatedDate datetime NOT NULL DEFAULT GETDATE(),
    ConsumableTypeID int NOT NULL REFERENCES ConsumableTypes (ConsumableTypeID),
    InstrumentID int NULL REFERENCES Instruments (InstrumentID)
);

CREATE TABLE Projects (
    ProjectID int IDENTITY(1,1) PRIMARY KEY,
    UserID int NOT NULL REFERENCES Users (UserID),
    Name nvarchar(255) NOT NULL,
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    UpdatedDate datetime NOT NULL DEFAULT GETDATE(),
    Active bit NOT NULL DEFAULT 1,
    Comments nvarchar(max) NULL
);

CREATE TABLE ScriptPackages (
    ScriptPackageID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(255) NOT NULL,
    Version nvarchar(50) NULL,
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    UpdatedDate datetime NOT NULL DEFAULT GETDATE()
);

CREATE TABLE ScriptTypes (
    ScriptTypeID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(100) NOT NULL UNIQUE,
    Description nvarchar(255) NULL
);

CREATE TABLE ScriptGroups (
    ScriptGroupID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(255) NOT NULL,
    ScriptPackageID int NULL REFERENCES ScriptPackages (ScriptPackageID),
    Version nvarchar(50) NULL,
    Active bit NOT NULL DEFAULT 1,
    PrivilegeID int NULL REFERENCES Privileges (PrivilegeID),
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    UpdatedDate datetime NOT NULL DEFAULT GETDATE(),
    ScriptTypeID int NULL REFERENCES ScriptTypes (ScriptTypeID),
    Description nvarchar(max) NULL,
    DisplayName nvarchar(255) NULL,
    BottleVolumeWaste real NULL,
    BottleVolumeCleaning real NULL,
    BottleVolumeElution real NULL,
    BottleVolumeImmobilization real NULL
);

CREATE TABLE ScriptFiles (
    ScriptFileID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(255) NOT NULL,
    Active bit NOT NULL DEFAULT 1,
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    UpdatedDate datetime NOT NULL DEFAULT GETDATE(),
    DocumentID int NULL REFERENCES Documents (DocumentID),
    ProcessTimeInSeconds int NULL
);

CREATE TABLE ScriptGroupsFiles (
    ScriptGroupsFileID int IDENTITY(1,1) PRIMARY KEY,
    ScriptGroupID int NOT NULL REFERENCES ScriptGroups (ScriptGroupID),
    ScriptFileID int NOT NULL REFERENCES ScriptFiles (ScriptFileID)
);

CREATE TABLE ScriptGroupsAssays (
    ScriptGroupsAssaysID int IDENTITY(1,1) PRIMARY KEY,
    ScriptGroupID int NOT NULL REFERENCES ScriptGroups (ScriptGroupID),
    AssayID int NOT NULL REFERENCES Assays (AssayID)
);

CREATE TABLE RunTypes (
    RunTypeID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(100) NOT NULL UNIQUE,
    Description nvarchar(255) NULL
);

CREATE TABLE Runs (
    RunID int IDENTITY(1,1) PRIMARY KEY,
    UserID int NOT NULL REFERENCES Users (UserID),
    Name nvarchar(255) NOT NULL,
    Comments nvarchar(max) NULL,
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    UpdatedDate datetime NOT NULL DEFAULT GETDATE(),
    Active bit NOT NULL DEFAULT 1,
    StatusTypeID int NOT NULL REFERENCES StatusTypes (StatusTypeID),
    NotificationProgress nvarchar(max) NULL,
    NotificationReport nvarchar(max) NULL,
    CardConsumableID int NULL REFERENCES Consumables (ConsumableID),
    InstrumentID int NULL REFERENCES Instruments (InstrumentID),
    CleaningConsumableID int NULL REFERENCES Consumables (ConsumableID),
    ElutionConsumableID int NULL REFERENCES Consumables (ConsumableID),
    ImmobilizationConsumableID int NULL REFERENCES Consumables (ConsumableID),
    ProjectID int NULL REFERENCES Projects (ProjectID),
    ScriptGroupID int NULL REFERENCES ScriptGroups (ScriptGroupID),
    RunTypeID int NULL REFERENCES RunTypes (RunTypeID)
);

CREATE TABLE ScanTypes (
    ScanTypeID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(100) NOT NULL UNIQUE,
    Description nvarchar(255) NULL
);

CREATE TABLE Samples (
    SampleID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(255) NOT NULL,
    Fov int NULL,
    LaneID int NULL,
    Comments nvarchar(max) NULL,
    RunID int NOT NULL REFERENCES Runs (RunID),
    CodesetID int NULL REFERENCES Codesets (CodesetID),
    CreatedUserID int NULL REFERENCES Users (UserID),
    CurrentStatusTypeID int NULL REFERENCES StatusTypes (StatusTypeID),
    Active bit NOT NULL DEFAULT 1,
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    UpdatedDate datetime NOT NULL DEFAULT GETDATE(),
    CodeSetConsumableID int NULL REFERENCES Consumables (ConsumableID),
    ScanTypeID int NULL REFERENCES ScanTypes (ScanTypeID)
);

CREATE TABLE SampleHistory (
    SampleHistoryID int IDENTITY(1,1) PRIMARY KEY,
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    StatusTypeID int NOT NULL REFERENCES StatusTypes (StatusTypeID),
    SampleID int NOT NULL REFERENCES Samples (SampleID),
    UserID int NULL REFERENCES Users (UserID)
);

CREATE TABLE SampleAssayAttributes (
    SampleAssayAttributeID int IDENTITY(1,1) PRIMARY KEY,
    AttributeValue nvarchar(255) NULL,
    SampleID int NOT NULL REFERENCES Samples (SampleID),
    AssayAttributeID int NOT NULL REFERENCES AssayAttributes (AssayAttributeID)
);

CREATE TABLE SampleFiles (
    SampleFileID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(255) NOT NULL,
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    SampleID int NOT NULL REFERENCES Samples (SampleID),
    DocumentID int NOT NULL REFERENCES Documents (DocumentID),
    CodesetID int NULL REFERENCES Codesets (CodesetID),
    CurrentStatus int NULL
);

CREATE TABLE RunFiles (
    RunFileID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(255) NOT NULL,
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    RunID int NOT NULL REFERENCES Runs (RunID),
    DocumentID int NOT NULL REFERENCES Documents (DocumentID)
);

CREATE TABLE SystemInformation (
    SystemInformationID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(255) NOT NULL,
    SmtpHost nvarchar(255) NULL,
    SmtpPort int NULL,
    SmtpUser nvarchar(255) NULL,
    SmtpPassword varbinary(max) NULL,
    CreatedDate datetime NOT NULL DEFAULT GETDATE(),
    UpdatedDate datetime NOT NULL DEFAULT GETDATE(),
    SmtpFromAddress nvarchar(255) NULL,
    EnableSSL bit NOT NULL DEFAULT 0,
    SecurityProtocol int NULL,
    DefaultUserID int NULL REFERENCES Users (UserID),
    SoftwareVersion nvarchar(50) NULL,
    Type nvarchar(50) NULL,
    SchemaVersion nvarchar(50) NULL
);

CREATE TABLE AlertTypes (
    AlertTypeID int IDENTITY(1,1) PRIMARY KEY,
    Type nvarchar(100) NOT NULL,
    Description nvarchar(255) NULL
);

CREATE TABLE Alerts (
    AlertID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(255) NOT NULL,
    Description nvarchar(max) NULL,
    AlertTypeID int NOT NULL REFERENCES AlertTypes (AlertTypeID)
);

CREATE TABLE UserAlerts (
    UserAlertID int IDENTITY(1,1) PRIMARY KEY,
    UserID int NOT NULL REFERENCES Users (UserID),
    AlertID int NOT NULL REFERENCES Alerts (AlertID)
);

CREATE TABLE BottleTypes (
    BottleTypeID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(100) NOT NULL UNIQUE,
    Description nvarchar(255) NULL
);

CREATE TABLE BottleMonitor (
    BottleMonitorID int IDENTITY(1,1) PRIMARY KEY,
    BottleTypeID int NOT NULL REFERENCES BottleTypes (BottleTypeID),
    InstrumentID int NULL REFERENCES Instruments (InstrumentID),
    VolumeLeft real NULL,
    VolumeLimit real NULL,
    VolumeAlert real NULL,
    OverrideSensorFailure bit NOT NULL DEFAULT 0,
    DaysSinceReplaced int NULL,
    LifeTimeDaysLimit int NULL,
    InstrumentTime datetime NULL
);

-- lookup rows whose IDs the code takes from its enums (FileType, StatusClassType, RunType, ScanType, ScriptType, InstrumentClassType);
-- every member the code looks up by name, but None and the filters All/ALL
SET IDENTITY_INSERT FileTypes ON;
INSERT INTO FileTypes (FileTypeID, Type) VALUES (1, 'MTX'), (2, 'RCC'), (3, 'LOG'), (4, 'PDF'), (5, 'XML'), (6, 'RLF'), (7, 'ALF'), (8, 'XAML'), (9, 'ZIP'), (10, 'RunArchive'), (11, 'IvdDataFileDat'), (100, 'CSV'), (101, 'GeneralArchive');
SET IDENTITY_INSERT FileTypes OFF;
-- the default assay Gen3.xml names (UploadRLF DefaultAssay): the assay a new run, and an uploaded RLF's code set, is given
INSERT INTO Assays (Name, Title) VALUES ('Gene Expression', 'Gene Expression');

SET IDENTITY_INSERT StatusTypes ON;
INSERT INTO StatusTypes (StatusTypeID, Name, Description) VALUES (1, 'Created', 'Created'), (2, 'Deleted', 'Deleted'), (3, 'Archived', 'Archived'), (100, 'RunRegistered', 'Run registered'), (101, 'RunInProgress', 'Run in progress'), (102, 'RunComplete', 'Run complete'),
    (103, 'SampleRegistered', 'Sample registered'), (200, 'PostHybPending', 'Post-hyb pending'), (201, 'PostHybProcessing', 'Post-hyb processing'), (202, 'PostHybComplete', 'Post-hyb complete'), (203, 'PostHybError', 'Post-hyb error'), (204, 'PostHybAbort', 'Post-hyb abort'), (300, 'ScanPending', 'Scan pending'), (301, 'ScanProcessing', 'Scan processing'),
    (302, 'ScanComplete', 'Scan complete'), (303, 'ScanError', 'Scan error'), (304, 'ScanAbort', 'Scan abort'), (400, 'AnalysisPending', 'Analysis pending'), (401, 'AnalysisProcessing', 'Analysis processing'),
    (402, 'AnalysisComplete', 'Analysis complete'), (403, 'AnalysisError', 'Analysis error'), (500, 'ReportPending', 'Report pending'), (501, 'ReportProcessing', 'Report processing'), (502, 'ReportComplete', 'Report complete'),
    (503, 'ReportError', 'Report error'), (504, 'ReportCompleteWithError', 'Report complete with error'), (600, 'ServicePending', 'Service pending'), (601, 'ServiceComplete', 'Service complete'), (602, 'ServiceError', 'Service error'),
    (701, 'SystemResetProcessing', 'System reset processing'), (702, 'SystemResetComplete', 'System reset complete'), (703, 'SystemResetError', 'System reset error'), (801, 'FileDepricated', 'File deprecated'), (802, 'FileCurrent', 'File current'), (803, 'SampleRescan', 'Sample rescan'),
    (10000, 'Acquisition', 'Acquisition'), (10001, 'Complete', 'Complete'), (10002, 'CompletedWithError', 'Completed with error'), (10003, 'CompletedWithErrorCode', 'Completed with error code'), (10004, 'Error', 'Error'), (10005, 'Hybridization', 'Hybridization'),
    (10006, 'Imaging_needed', 'Imaging needed'), (10007, 'Initialized', 'Initialized'), (10008, 'NotCompletedWithError', 'Not completed with error'), (10009, 'NotCompletedWithErrorCode', 'Not completed with error code'), (10010, 'Pending', 'Pending'), (10011, 'Prov', 'Prov'),
    (10012, 'ProvAbort', 'Prov abort'), (10013, 'Ready', 'Ready'), (10014, 'Scanning', 'Scanning'), (10015, 'Washing', 'Washing'), (10016, 'QC', 'QC');
SET IDENTITY_INSERT StatusTypes OFF;

-- the roles RoleClassType names (Role.RoleType is read from the name); accounts are added under one of them
INSERT INTO Roles (Name, Description) VALUES ('General', 'Operator'), ('Administrator', 'Administrator'), ('TalviTo', 'Service');
-- the service's own account: AddAssay gives the new assay's privileges to the user named TalviTo (no password: it cannot log in)
INSERT INTO Users (RoleID, Name, Active) SELECT RoleID, 'TalviTo', 1 FROM Roles WHERE Name = 'TalviTo';
-- the first administrator, with the blank password's hash the web app's first run (ResetAdminPassword) looks for
INSERT INTO Users (RoleID, Name, Password, Active) SELECT RoleID, 'Administrator', '1000:9OgGCWRxwb354pI0HU8hv+bqNVHzojbr:sRPN5GC0Z3flPWFsx90tUpHi7yCYXlst', 1 FROM Roles WHERE Name = 'Administrator';
INSERT INTO RunTypes (Name) VALUES ('PostHyb'), ('Service'), ('User'), ('UserUploaded');
INSERT INTO ScanTypes (Name) VALUES ('Standard'), ('Smart'), ('Fast');
INSERT INTO ScriptTypes (Name) VALUES ('General'), ('PostHyb'), ('BottlePressureCheck'), ('PreRun'), ('PostRun'), ('DiagnosticScripts'), ('InstrumentMaintenance'),
    ('BottlePressure'), ('CommandInfo'), ('EXECUTABLE'), ('Protocol'), ('RunTemplateGroups'), ('RunTemplateReport'), ('StandAlone'), ('stPreFlight');
-- the default user (the shipped <QuickStart User>) creates the runs while user management is off; the updater reads the version
INSERT INTO SystemInformation (Name, Type, DefaultUserID, SoftwareVersion) SELECT 'Gen3', 'Gen3', UserID, '1.0.0.0' FROM Users WHERE Name = 'TalviTo';
INSERT INTO InstrumentTypes (Name) VALUES ('Gen3'), ('MAXdx');
-- the instrument a new run is given (the web app takes the first)
INSERT INTO Instruments (Name, InstrumentTypeID) SELECT 'Gen3', InstrumentTypeID FROM InstrumentTypes WHERE Name = 'Gen3';
-- the instrument's bottle monitors the GUI reads (its reagent timer, Monitor Bottles, Empty Waste, Change Reagents), with
-- the volumes and days of the shipped <BottleLevels> (none given) and the clock set now
INSERT INTO BottleTypes (Name) VALUES ('Waste'), ('Cleaning'), ('Elution'), ('Immobilization'), ('CYCLECLEANING');
INSERT INTO BottleMonitor (BottleTypeID, InstrumentID, VolumeLeft, VolumeLimit, VolumeAlert, DaysSinceReplaced, LifeTimeDaysLimit, InstrumentTime)
    SELECT BottleTypeID, InstrumentID, 0, 0, 0, 0, 0, GETDATE() FROM BottleTypes, Instruments;
GO

-- called by name (CommandType.StoredProcedure) in Source/Tools/Database/SystemProcessData.cs
CREATE PROCEDURE sp_Delete_Assay @AssayName varchar(255)
AS
BEGIN
    DELETE FROM AssayAttributeValues WHERE AssayAttributeID IN (SELECT AssayAttributeID FROM AssayAttributes WHERE AssayID IN (SELECT AssayID FROM Assays WHERE Name = @AssayName));
    DELETE FROM AssayAttributes WHERE AssayID IN (SELECT AssayID FROM Assays WHERE Name = @AssayName);
    DELETE FROM ScriptGroupsAssays WHERE AssayID IN (SELECT AssayID FROM Assays WHERE Name = @AssayName);
    UPDATE Privileges SET AssayID = NULL WHERE AssayID IN (SELECT AssayID FROM Assays WHERE Name = @AssayName);
    UPDATE Codesets SET AssayID = NULL WHERE AssayID IN (SELECT AssayID FROM Assays WHERE Name = @AssayName);
    DELETE FROM Assays WHERE Name = @AssayName;
END
GO
