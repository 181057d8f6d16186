-- Creates or updates DeleteData and DeleteData_TypeAndBench. No placeholders.
-- DeleteData @del deletes the next @del units due by the current limits (TimeLimitsOfTypes),
-- oldest first: a unit older than its LimitMain is deleted with its protocol rows, a unit only
-- older than its LimitProtocol loses its protocol rows. @del NULL or 0 takes UnitsToDelete from
-- DeleteParameters. With RenewLimits = 1 in DeleteParameters the limits are renewed first. Each
-- run that deletes something writes one row to DeleteLog. The limits may be per type or per type
-- and bench; both are handled.
IF OBJECT_ID(N'dbo.DeleteData', N'P') IS NULL
    EXEC (N'CREATE PROCEDURE dbo.DeleteData AS RETURN 0')
GO
ALTER PROCEDURE dbo.DeleteData
    @del int
AS
BEGIN
    SET NOCOUNT ON
    SET XACT_ABORT ON
    DECLARE @start datetime, @renew tinyint, @units int, @deletedMain int, @deletedProtocol int
    SET @start = GETDATE()
    SELECT TOP 1 @renew = RenewLimits, @units = UnitsToDelete FROM dbo.DeleteParameters ORDER BY Id
    IF @del IS NULL OR @del <= 0
        SET @del = @units
    IF @del IS NULL OR @del <= 0
        RETURN

    IF @renew = 1
    BEGIN
        IF EXISTS (SELECT * FROM dbo.TimeLimitsOfTypes WHERE BenchId IS NOT NULL)
            EXEC dbo.TimeLimitsRenew_TypeAndBench
        ELSE
            EXEC dbo.TimeLimitsRenew
    END

    CREATE TABLE #units (
        PkIdent int NOT NULL PRIMARY KEY,
        LimitId int NOT NULL,
        DeleteMain bit NOT NULL
    )
    INSERT INTO #units (PkIdent, LimitId, DeleteMain)
    SELECT TOP (@del) m.PkIdent, l.Id, CASE WHEN m.[Time] < l.LimitMain THEN 1 ELSE 0 END
    FROM dbo.MainData m
    INNER JOIN dbo.TimeLimitsOfTypes l
        ON l.TypeId = m.[Type] AND (l.BenchId IS NULL OR l.BenchId = m.TestBench)
    WHERE m.[Time] < l.LimitMain
       OR (m.[Time] < l.LimitProtocol
           AND EXISTS (SELECT * FROM dbo.ProtocolData p WHERE p.FkIdent = m.PkIdent))
    ORDER BY m.[Time]

    BEGIN TRANSACTION
    DELETE p FROM dbo.ProtocolData p INNER JOIN #units u ON u.PkIdent = p.FkIdent
    SET @deletedProtocol = @@ROWCOUNT
    DELETE m FROM dbo.MainData m INNER JOIN #units u ON u.PkIdent = m.PkIdent WHERE u.DeleteMain = 1
    SET @deletedMain = @@ROWCOUNT
    UPDATE l SET UnitsToDelete = CASE WHEN l.UnitsToDelete > c.Units THEN l.UnitsToDelete - c.Units ELSE 0 END
    FROM dbo.TimeLimitsOfTypes l
    INNER JOIN (SELECT LimitId, COUNT(*) AS Units FROM #units GROUP BY LimitId) c ON c.LimitId = l.Id
    IF @deletedMain + @deletedProtocol > 0
        INSERT INTO dbo.DeleteLog ([Day], Duration, DeletedMain, DeletedProtocol)
        VALUES (GETDATE(), GETDATE() - @start, @deletedMain, @deletedProtocol)
    COMMIT TRANSACTION

    DROP TABLE #units
END
GO
-- The _TypeAndBench form is called while the limits are kept per type and bench; DeleteData
-- matches each unit on type and bench then, so it does the work.
IF OBJECT_ID(N'dbo.DeleteData_TypeAndBench', N'P') IS NULL
    EXEC (N'CREATE PROCEDURE dbo.DeleteData_TypeAndBench AS RETURN 0')
GO
ALTER PROCEDURE dbo.DeleteData_TypeAndBench
    @del int
AS
BEGIN
    SET NOCOUNT ON
    EXEC dbo.DeleteData @del = @del
END
GO
