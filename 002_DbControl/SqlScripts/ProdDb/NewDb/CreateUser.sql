-- Gives the login a user in the result database with read, write and execute rights.
-- Placeholder: LoginName.
SET NOCOUNT ON
DECLARE @login sysname, @sql nvarchar(max)
SET @login = N'{LoginName}'
IF NOT EXISTS (SELECT * FROM sys.server_principals WHERE name = @login)
BEGIN
    RAISERROR (N'Login %s does not exist, so no database user was made for it.', 16, 1, @login)
END
ELSE
BEGIN
    IF NOT EXISTS (SELECT * FROM sys.database_principals WHERE name = @login)
    BEGIN
        SET @sql = N'CREATE USER ' + QUOTENAME(@login) + N' FOR LOGIN ' + QUOTENAME(@login)
        EXEC (@sql)
    END
    EXEC sp_addrolemember N'db_datareader', @login
    EXEC sp_addrolemember N'db_datawriter', @login
    SET @sql = N'GRANT EXECUTE TO ' + QUOTENAME(@login)
    EXEC (@sql)
    PRINT N'User ' + @login + N' has read, write and execute rights.'
END
GO
