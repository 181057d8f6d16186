-- Manual deletion of the units selected on the deletion screen, run on the result database.
-- Placeholders: whereString (the WHERE clause on MainData built by the program, used as it is)
-- and DeleteProtocol ("True"/"False"). Bound parameters: @DateFrom, @DateUntil, @Serial, which the
-- WHERE clause may use.
-- DeleteProtocol True: only the protocol rows of the selected units are deleted, the units stay.
-- DeleteProtocol False: the selected units are deleted together with their protocol rows.
-- One batch on purpose: with bound parameters each batch runs on its own.
SET NOCOUNT ON
SET XACT_ABORT ON
DECLARE @start datetime, @deletedMain int, @deletedProtocol int
SET @start = GETDATE()
SET @deletedMain = 0
CREATE TABLE #selected (PkIdent int NOT NULL PRIMARY KEY)
INSERT INTO #selected (PkIdent)
SELECT PkIdent FROM dbo.MainData {whereString}
BEGIN TRANSACTION
DELETE p FROM dbo.ProtocolData p INNER JOIN #selected s ON s.PkIdent = p.FkIdent
SET @deletedProtocol = @@ROWCOUNT
IF N'{DeleteProtocol}' <> N'True'
BEGIN
    DELETE m FROM dbo.MainData m INNER JOIN #selected s ON s.PkIdent = m.PkIdent
    SET @deletedMain = @@ROWCOUNT
END
IF @deletedMain + @deletedProtocol > 0
    INSERT INTO dbo.DeleteLog ([Day], Duration, DeletedMain, DeletedProtocol)
    VALUES (GETDATE(), GETDATE() - @start, @deletedMain, @deletedProtocol)
COMMIT TRANSACTION
DROP TABLE #selected
RAISERROR (N'Deleted %d units and %d protocol rows.', 0, 1, @deletedMain, @deletedProtocol)
GO
