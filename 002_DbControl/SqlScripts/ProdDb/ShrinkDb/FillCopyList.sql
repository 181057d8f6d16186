-- Shrink step 1: fills the copy list (xTimeLimitsOfTypes) from the current limits: per limit row
-- the units there are and the units that stay (not older than LimitMain) and so get copied.
-- Reports the units to copy ("1: n") and an estimate in seconds ("2: n"). No placeholders.
SET NOCOUNT ON
DECLARE @copy int, @seconds int
DELETE FROM dbo.xTimeLimitsOfTypes
INSERT INTO dbo.xTimeLimitsOfTypes (TypeId, BenchId, UnitsTotal, UnitsToCopy)
SELECT l.TypeId, l.BenchId,
    (SELECT COUNT(*) FROM dbo.MainData m
     WHERE m.[Type] = l.TypeId AND (l.BenchId IS NULL OR m.TestBench = l.BenchId)),
    (SELECT COUNT(*) FROM dbo.MainData m
     WHERE m.[Type] = l.TypeId AND (l.BenchId IS NULL OR m.TestBench = l.BenchId)
       AND (l.LimitMain IS NULL OR m.[Time] >= l.LimitMain))
FROM dbo.TimeLimitsOfTypes l
ORDER BY l.Id
SELECT @copy = COUNT(*) FROM dbo.MainData m
WHERE NOT EXISTS (SELECT * FROM dbo.TimeLimitsOfTypes l
                  WHERE l.TypeId = m.[Type] AND (l.BenchId IS NULL OR l.BenchId = m.TestBench)
                    AND m.[Time] < l.LimitMain)
SET @seconds = @copy / 200
RAISERROR (N'1: %d', 5, 1, @copy) WITH NOWAIT
RAISERROR (N'2: %d', 5, 1, @seconds) WITH NOWAIT
GO
