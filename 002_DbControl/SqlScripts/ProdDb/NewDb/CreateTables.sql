-- Creates the tables of the result database; tables, keys and indexes that exist already are kept,
-- so the script also brings an existing database up to date. No placeholders.
SET NOCOUNT ON
-- Lookup tables that MainData refers to (read as the deletion filters).
IF OBJECT_ID(N'dbo.TypeID', N'U') IS NULL
CREATE TABLE dbo.TypeID (
    Id int IDENTITY(1,1) NOT NULL CONSTRAINT PK_TypeID PRIMARY KEY,
    Name nvarchar(100) NOT NULL,
    BaseType int NOT NULL CONSTRAINT DF_TypeID_BaseType DEFAULT (0)
)
IF OBJECT_ID(N'dbo.BenchID', N'U') IS NULL
CREATE TABLE dbo.BenchID (
    Id int IDENTITY(1,1) NOT NULL CONSTRAINT PK_BenchID PRIMARY KEY,
    Name nvarchar(100) NOT NULL
)
IF OBJECT_ID(N'dbo.ResultID', N'U') IS NULL
CREATE TABLE dbo.ResultID (
    Id int IDENTITY(1,1) NOT NULL CONSTRAINT PK_ResultID PRIMARY KEY,
    [Text] nvarchar(100) NOT NULL
)
IF OBJECT_ID(N'dbo.TestKindID', N'U') IS NULL
CREATE TABLE dbo.TestKindID (
    Id int IDENTITY(1,1) NOT NULL CONSTRAINT PK_TestKindID PRIMARY KEY,
    [Text] nvarchar(100) NOT NULL
)
GO
-- One row per tested unit, and the protocol rows of each unit.
IF OBJECT_ID(N'dbo.MainData', N'U') IS NULL
CREATE TABLE dbo.MainData (
    PkIdent int IDENTITY(1,1) NOT NULL CONSTRAINT PK_MainData PRIMARY KEY,
    Serial nvarchar(100) NOT NULL,
    [Time] datetime NOT NULL,
    [Type] int NOT NULL,
    TestBench int NOT NULL,
    Result int NOT NULL,
    TestKind int NOT NULL
)
IF OBJECT_ID(N'dbo.ProtocolData', N'U') IS NULL
CREATE TABLE dbo.ProtocolData (
    FkIdent int NOT NULL
)
GO
IF OBJECT_ID(N'dbo.FK_MainData_TypeID', N'F') IS NULL
    ALTER TABLE dbo.MainData ADD CONSTRAINT FK_MainData_TypeID FOREIGN KEY ([Type]) REFERENCES dbo.TypeID (Id)
IF OBJECT_ID(N'dbo.FK_MainData_BenchID', N'F') IS NULL
    ALTER TABLE dbo.MainData ADD CONSTRAINT FK_MainData_BenchID FOREIGN KEY (TestBench) REFERENCES dbo.BenchID (Id)
IF OBJECT_ID(N'dbo.FK_MainData_ResultID', N'F') IS NULL
    ALTER TABLE dbo.MainData ADD CONSTRAINT FK_MainData_ResultID FOREIGN KEY (Result) REFERENCES dbo.ResultID (Id)
IF OBJECT_ID(N'dbo.FK_MainData_TestKindID', N'F') IS NULL
    ALTER TABLE dbo.MainData ADD CONSTRAINT FK_MainData_TestKindID FOREIGN KEY (TestKind) REFERENCES dbo.TestKindID (Id)
IF OBJECT_ID(N'dbo.FK_ProtocolData_MainData', N'F') IS NULL
    ALTER TABLE dbo.ProtocolData ADD CONSTRAINT FK_ProtocolData_MainData FOREIGN KEY (FkIdent) REFERENCES dbo.MainData (PkIdent)
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'dbo.MainData') AND name = N'IX_MainData_Time')
    CREATE INDEX IX_MainData_Time ON dbo.MainData ([Time])
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'dbo.MainData') AND name = N'IX_MainData_Type')
    CREATE INDEX IX_MainData_Type ON dbo.MainData ([Type], TestBench, [Time])
IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'dbo.ProtocolData') AND name = N'IX_ProtocolData_FkIdent')
    CREATE CLUSTERED INDEX IX_ProtocolData_FkIdent ON dbo.ProtocolData (FkIdent)
GO
-- Deletion settings (one row), deletion log, and the time limits per type (or type and bench):
-- the current ones, the preview ones and the copy list of the shrink workspace.
IF OBJECT_ID(N'dbo.DeleteParameters', N'U') IS NULL
CREATE TABLE dbo.DeleteParameters (
    Id int NOT NULL CONSTRAINT PK_DeleteParameters PRIMARY KEY,
    UnitsToDelete int NOT NULL,
    CaseProtocol int NOT NULL,
    TimeLimitProtocol int NOT NULL,
    UnitsToKeep int NOT NULL,
    CaseMain int NOT NULL,
    TimeLimitMain int NOT NULL,
    RenewLimits tinyint NOT NULL
)
IF OBJECT_ID(N'dbo.DeleteLog', N'U') IS NULL
CREATE TABLE dbo.DeleteLog (
    Id int IDENTITY(1,1) NOT NULL CONSTRAINT PK_DeleteLog PRIMARY KEY,
    [Day] datetime NOT NULL,
    Duration datetime NOT NULL,
    DeletedMain int NOT NULL,
    DeletedProtocol int NOT NULL
)
IF OBJECT_ID(N'dbo.TimeLimitsOfTypes', N'U') IS NULL
CREATE TABLE dbo.TimeLimitsOfTypes (
    Id int IDENTITY(1,1) NOT NULL CONSTRAINT PK_TimeLimitsOfTypes PRIMARY KEY,
    TypeId int NOT NULL,
    BenchId int NULL,
    LimitMain datetime NULL,
    LimitProtocol datetime NULL,
    UnitsToDelete int NOT NULL
)
IF OBJECT_ID(N'dbo.TimeLimitsOfTypesPreview', N'U') IS NULL
CREATE TABLE dbo.TimeLimitsOfTypesPreview (
    Id int IDENTITY(1,1) NOT NULL CONSTRAINT PK_TimeLimitsOfTypesPreview PRIMARY KEY,
    TypeId int NOT NULL,
    BenchId int NULL,
    LimitMain datetime NULL,
    LimitProtocol datetime NULL,
    UnitsToDelete int NOT NULL
)
IF OBJECT_ID(N'dbo.xTimeLimitsOfTypes', N'U') IS NULL
CREATE TABLE dbo.xTimeLimitsOfTypes (
    Id int IDENTITY(1,1) NOT NULL CONSTRAINT PK_xTimeLimitsOfTypes PRIMARY KEY,
    TypeId int NOT NULL,
    BenchId int NULL,
    UnitsTotal int NOT NULL,
    UnitsToCopy int NOT NULL
)
GO
-- Default settings: both deletions off, limits in months, 1000 units per deletion run, limits
-- renewed by every deletion run.
IF NOT EXISTS (SELECT * FROM dbo.DeleteParameters)
    INSERT INTO dbo.DeleteParameters (Id, UnitsToDelete, CaseProtocol, TimeLimitProtocol, UnitsToKeep, CaseMain, TimeLimitMain, RenewLimits)
    VALUES (1, 1000, 0, 12, 1000, 0, 24, 1)
GO
