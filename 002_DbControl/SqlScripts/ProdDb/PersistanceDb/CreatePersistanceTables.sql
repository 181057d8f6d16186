-- Creates the table of the persistence database when it does not exist yet: one stored value per
-- key. No placeholders.
SET NOCOUNT ON
IF OBJECT_ID(N'dbo.PersistanceData', N'U') IS NULL
CREATE TABLE dbo.PersistanceData (
    Id int IDENTITY(1,1) NOT NULL CONSTRAINT PK_PersistanceData PRIMARY KEY,
    [Key] nvarchar(200) NOT NULL CONSTRAINT UQ_PersistanceData_Key UNIQUE,
    Value nvarchar(max) NULL,
    Changed datetime NOT NULL CONSTRAINT DF_PersistanceData_Changed DEFAULT (GETDATE())
)
GO
