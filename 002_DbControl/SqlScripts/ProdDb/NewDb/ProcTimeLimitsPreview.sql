-- Creates or updates TimeLimitsPreview and TimeLimitsPreview_TypeAndBench. No placeholders.
-- Both compute the deletion time limits from the given settings into TimeLimitsOfTypesPreview,
-- one row per type (per type and bench for the _TypeAndBench form):
--   @main  1 = delete whole units (with their protocol rows) older than @lim months, 0 = off
--   @prot  protocol deletion, keeping the units themselves:
--          0 = off
--          1 = protocols older than @months months
--          2 = protocols older than @months months that are not among the newest @trans units
--          3 = protocols that are not among the newest @trans units
--          4 = protocols older than @months months or not among the newest @trans units
-- LimitMain and LimitProtocol hold the resulting cut-off times (NULL = nothing to delete) and
-- UnitsToDelete the number of units that a deletion would touch. The _TypeAndBench form is
-- TimeLimitsPreview with @typeAndBench = 1.
IF OBJECT_ID(N'dbo.TimeLimitsPreview', N'P') IS NULL
    EXEC (N'CREATE PROCEDURE dbo.TimeLimitsPreview AS RETURN 0')
GO
ALTER PROCEDURE dbo.TimeLimitsPreview
    @trans int,
    @months int,
    @main int,
    @prot int,
    @lim int,
    @typeAndBench bit = 0
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @now datetime, @mainLimit datetime, @ageLimit datetime
    SET @now = GETDATE()
    SET @mainLimit = NULL
    IF @main = 1
        SET @mainLimit = DATEADD(month, -@lim, @now)
    SET @ageLimit = DATEADD(month, -@months, @now)

    -- One row per type, or per type and bench (BenchId is NULL unless @typeAndBench = 1).
    -- RankLimit: time of the unit at place @trans (newest first) of the row's units; the units
    -- older than it are not among the newest @trans. NULL when there are fewer units.
    CREATE TABLE #limits (
        TypeId int NOT NULL,
        BenchId int NULL,
        RankLimit datetime NULL,
        LimitProtocol datetime NULL
    )
    ;WITH units AS (
        SELECT [Type], CASE WHEN @typeAndBench = 1 THEN TestBench END AS BenchId, [Time]
        FROM dbo.MainData)
    INSERT INTO #limits (TypeId, BenchId, RankLimit)
    SELECT t.[Type], t.BenchId, CASE WHEN @trans <= 0 THEN CONVERT(datetime, '99991231', 112) ELSE r.[Time] END
    FROM (SELECT DISTINCT [Type], BenchId FROM units) t
    LEFT JOIN (SELECT [Type], BenchId, [Time],
                      ROW_NUMBER() OVER (PARTITION BY [Type], BenchId ORDER BY [Time] DESC) AS RowNo
               FROM units) r
        ON r.[Type] = t.[Type] AND (@typeAndBench = 0 OR r.BenchId = t.BenchId) AND r.RowNo = @trans

    UPDATE #limits SET LimitProtocol =
        CASE @prot
            WHEN 1 THEN @ageLimit
            WHEN 2 THEN CASE WHEN RankLimit IS NULL THEN NULL WHEN RankLimit < @ageLimit THEN RankLimit ELSE @ageLimit END
            WHEN 3 THEN RankLimit
            WHEN 4 THEN CASE WHEN RankLimit > @ageLimit THEN RankLimit ELSE @ageLimit END
        END

    DELETE FROM dbo.TimeLimitsOfTypesPreview
    INSERT INTO dbo.TimeLimitsOfTypesPreview (TypeId, BenchId, LimitMain, LimitProtocol, UnitsToDelete)
    SELECT l.TypeId, l.BenchId, @mainLimit, l.LimitProtocol,
        (SELECT COUNT(*) FROM dbo.MainData m
         WHERE m.[Type] = l.TypeId AND (@typeAndBench = 0 OR m.TestBench = l.BenchId)
           AND (m.[Time] < @mainLimit
                OR (m.[Time] < l.LimitProtocol
                    AND EXISTS (SELECT * FROM dbo.ProtocolData p WHERE p.FkIdent = m.PkIdent))))
    FROM #limits l
    ORDER BY l.TypeId, l.BenchId

    DROP TABLE #limits
END
GO
IF OBJECT_ID(N'dbo.TimeLimitsPreview_TypeAndBench', N'P') IS NULL
    EXEC (N'CREATE PROCEDURE dbo.TimeLimitsPreview_TypeAndBench AS RETURN 0')
GO
ALTER PROCEDURE dbo.TimeLimitsPreview_TypeAndBench
    @trans int,
    @months int,
    @main int,
    @prot int,
    @lim int
AS
    EXEC dbo.TimeLimitsPreview @trans = @trans, @months = @months, @main = @main, @prot = @prot,
        @lim = @lim, @typeAndBench = 1
GO
