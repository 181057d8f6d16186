-- Shrink step 2: keeps only the data within the current limits by copying it aside, emptying
-- MainData and ProtocolData and copying it back; the freed space is then released by the shrink.
-- Units older than their LimitMain are left out, and so are the protocol rows of units older than
-- their LimitProtocol. When more units would be copied than removed, nothing is done and the copy
-- limit is reported with severity 6, so the run goes on with deleting instead.
-- Reports the units copied ("4: n"). One batch: all or nothing. No placeholders.
SET NOCOUNT ON
SET XACT_ABORT ON
DECLARE @start datetime, @total int, @copy int, @remove int, @protocolBefore int, @protocolCopied int, @protocolRemoved int
SET @start = GETDATE()
SELECT @total = COUNT(*) FROM dbo.MainData
SELECT @copy = COUNT(*) FROM dbo.MainData m
WHERE NOT EXISTS (SELECT * FROM dbo.TimeLimitsOfTypes l
                  WHERE l.TypeId = m.[Type] AND (l.BenchId IS NULL OR l.BenchId = m.TestBench)
                    AND m.[Time] < l.LimitMain)
SET @remove = @total - @copy
IF @copy > @remove
BEGIN
    RAISERROR (N'Copy limit reached, %d units would be copied and only %d removed.', 6, 1, @copy, @remove) WITH NOWAIT
    RETURN
END

SELECT m.PkIdent, m.Serial, m.[Time], m.[Type], m.TestBench, m.Result, m.TestKind
INTO #mainCopy
FROM dbo.MainData m
WHERE NOT EXISTS (SELECT * FROM dbo.TimeLimitsOfTypes l
                  WHERE l.TypeId = m.[Type] AND (l.BenchId IS NULL OR l.BenchId = m.TestBench)
                    AND m.[Time] < l.LimitMain)
SELECT p.*
INTO #protocolCopy
FROM dbo.ProtocolData p
INNER JOIN #mainCopy m ON m.PkIdent = p.FkIdent
WHERE NOT EXISTS (SELECT * FROM dbo.TimeLimitsOfTypes l
                  WHERE l.TypeId = m.[Type] AND (l.BenchId IS NULL OR l.BenchId = m.TestBench)
                    AND m.[Time] < l.LimitProtocol)
SELECT @protocolBefore = COUNT(*) FROM dbo.ProtocolData
SELECT @protocolCopied = COUNT(*) FROM #protocolCopy
SET @protocolRemoved = @protocolBefore - @protocolCopied

BEGIN TRANSACTION
IF OBJECT_ID(N'dbo.FK_ProtocolData_MainData', N'F') IS NOT NULL
    ALTER TABLE dbo.ProtocolData DROP CONSTRAINT FK_ProtocolData_MainData
TRUNCATE TABLE dbo.ProtocolData
TRUNCATE TABLE dbo.MainData
SET IDENTITY_INSERT dbo.MainData ON
INSERT INTO dbo.MainData (PkIdent, Serial, [Time], [Type], TestBench, Result, TestKind)
SELECT PkIdent, Serial, [Time], [Type], TestBench, Result, TestKind FROM #mainCopy
SET IDENTITY_INSERT dbo.MainData OFF
INSERT INTO dbo.ProtocolData SELECT * FROM #protocolCopy
ALTER TABLE dbo.ProtocolData ADD CONSTRAINT FK_ProtocolData_MainData FOREIGN KEY (FkIdent) REFERENCES dbo.MainData (PkIdent)
UPDATE dbo.TimeLimitsOfTypes SET UnitsToDelete = 0
IF @remove + @protocolRemoved > 0
    INSERT INTO dbo.DeleteLog ([Day], Duration, DeletedMain, DeletedProtocol)
    VALUES (GETDATE(), GETDATE() - @start, @remove, @protocolRemoved)
COMMIT TRANSACTION

DROP TABLE #protocolCopy
DROP TABLE #mainCopy
RAISERROR (N'4: %d', 5, 1, @copy) WITH NOWAIT
GO
