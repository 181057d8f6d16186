-- Creates or updates TimeLimitsRenew and TimeLimitsRenew_TypeAndBench. No placeholders.
-- Both read the saved settings (DeleteParameters), compute the limits with TimeLimitsPreview and
-- make them the current limits in TimeLimitsOfTypes. The preview table is left holding the same
-- rows. The _TypeAndBench form is TimeLimitsRenew with @typeAndBench = 1.
IF OBJECT_ID(N'dbo.TimeLimitsRenew', N'P') IS NULL
    EXEC (N'CREATE PROCEDURE dbo.TimeLimitsRenew AS RETURN 0')
GO
ALTER PROCEDURE dbo.TimeLimitsRenew
    @typeAndBench bit = 0
AS
BEGIN
    SET NOCOUNT ON
    SET XACT_ABORT ON
    DECLARE @trans int, @months int, @main int, @prot int, @lim int
    SELECT TOP 1 @trans = UnitsToKeep, @months = TimeLimitProtocol, @main = CaseMain,
                 @prot = CaseProtocol, @lim = TimeLimitMain
    FROM dbo.DeleteParameters
    ORDER BY Id
    IF @@ROWCOUNT = 0
        RETURN

    EXEC dbo.TimeLimitsPreview @trans = @trans, @months = @months, @main = @main, @prot = @prot,
        @lim = @lim, @typeAndBench = @typeAndBench

    BEGIN TRANSACTION
    DELETE FROM dbo.TimeLimitsOfTypes
    INSERT INTO dbo.TimeLimitsOfTypes (TypeId, BenchId, LimitMain, LimitProtocol, UnitsToDelete)
    SELECT TypeId, BenchId, LimitMain, LimitProtocol, UnitsToDelete
    FROM dbo.TimeLimitsOfTypesPreview
    ORDER BY Id
    COMMIT TRANSACTION
END
GO
IF OBJECT_ID(N'dbo.TimeLimitsRenew_TypeAndBench', N'P') IS NULL
    EXEC (N'CREATE PROCEDURE dbo.TimeLimitsRenew_TypeAndBench AS RETURN 0')
GO
ALTER PROCEDURE dbo.TimeLimitsRenew_TypeAndBench
AS
    EXEC dbo.TimeLimitsRenew @typeAndBench = 1
GO
