-- Creates a result database, or the persistence database, when it does not exist yet
-- (server connection, no catalog).
-- Placeholders: DbName, DbPath (folder ending in a backslash, or empty for the server default).
-- The log file's logical name is the database name plus "_Log".
SET NOCOUNT ON
DECLARE @db sysname, @path nvarchar(260), @sql nvarchar(max)
SET @db = N'{DbName}'
SET @path = N'{DbPath}'
IF DB_ID(@db) IS NOT NULL
BEGIN
    PRINT N'Database ' + @db + N' exists already and is kept.'
END
ELSE
BEGIN
    SET @sql = N'CREATE DATABASE ' + QUOTENAME(@db)
    IF @path <> N''
        SET @sql = @sql
            + N' ON PRIMARY (NAME = N''' + REPLACE(@db, N'''', N'''''')
            + N''', FILENAME = N''' + REPLACE(@path + @db + N'.mdf', N'''', N'''''') + N''')'
            + N' LOG ON (NAME = N''' + REPLACE(@db + N'_Log', N'''', N'''''')
            + N''', FILENAME = N''' + REPLACE(@path + @db + N'_Log.ldf', N'''', N'''''') + N''')'
    EXEC (@sql)
    PRINT N'Database ' + @db + N' created.'
END
GO
