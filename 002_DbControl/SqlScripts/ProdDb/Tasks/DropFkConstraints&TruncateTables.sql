-- Empties the result database: drops the foreign key that blocks truncating MainData, truncates
-- the data and deletion tables and adds the key again. Lookup tables and DeleteParameters keep
-- their rows. No placeholders.
SET NOCOUNT ON
SET XACT_ABORT ON
BEGIN TRANSACTION
IF OBJECT_ID(N'dbo.FK_ProtocolData_MainData', N'F') IS NOT NULL
    ALTER TABLE dbo.ProtocolData DROP CONSTRAINT FK_ProtocolData_MainData
TRUNCATE TABLE dbo.ProtocolData
TRUNCATE TABLE dbo.MainData
TRUNCATE TABLE dbo.DeleteLog
TRUNCATE TABLE dbo.TimeLimitsOfTypes
TRUNCATE TABLE dbo.TimeLimitsOfTypesPreview
TRUNCATE TABLE dbo.xTimeLimitsOfTypes
ALTER TABLE dbo.ProtocolData ADD CONSTRAINT FK_ProtocolData_MainData FOREIGN KEY (FkIdent) REFERENCES dbo.MainData (PkIdent)
COMMIT TRANSACTION
PRINT N'Data tables emptied.'
GO
