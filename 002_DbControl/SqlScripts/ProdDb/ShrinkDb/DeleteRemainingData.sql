-- Shrink step 3: deletes the units still due by the current limits, in runs of 10000 units
-- through DeleteData, until none is left or a run makes no progress.
-- Reports the units due ("1: n") and the units done so far ("4: n"). No placeholders.
SET NOCOUNT ON
DECLARE @left int, @before int, @done int
SET @done = 0
SELECT @left = ISNULL(SUM(UnitsToDelete), 0) FROM dbo.TimeLimitsOfTypes
RAISERROR (N'1: %d', 5, 1, @left) WITH NOWAIT
WHILE @left > 0
BEGIN
    SET @before = @left
    EXEC dbo.DeleteData @del = 10000
    SELECT @left = ISNULL(SUM(UnitsToDelete), 0) FROM dbo.TimeLimitsOfTypes
    IF @left >= @before
        BREAK
    SET @done = @done + (@before - @left)
    RAISERROR (N'4: %d', 5, 1, @done) WITH NOWAIT
END
GO
