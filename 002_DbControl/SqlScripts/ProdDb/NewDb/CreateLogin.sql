-- Creates or updates the server login of the result database (server connection, no catalog).
-- Placeholders: LoginName, LoginPwd, DbName, DefLanguage, NewLogin and OverwritePwd ("True"/"False").
-- NewLogin True: the login is created; if it exists, its password is replaced only when
-- OverwritePwd is True, otherwise that is an error (choose another login name).
-- NewLogin False: the login is expected to exist and is left as it is.
SET NOCOUNT ON
DECLARE @login sysname, @pwd nvarchar(128), @db sysname, @lang sysname, @newLogin nvarchar(5), @overwrite nvarchar(5), @sql nvarchar(max)
SET @login = N'{LoginName}'
SET @pwd = N'{LoginPwd}'
SET @db = N'{DbName}'
SET @lang = N'{DefLanguage}'
SET @newLogin = N'{NewLogin}'
SET @overwrite = N'{OverwritePwd}'
IF @newLogin = N'True'
BEGIN
    IF NOT EXISTS (SELECT * FROM sys.server_principals WHERE name = @login)
    BEGIN
        SET @sql = N'CREATE LOGIN ' + QUOTENAME(@login)
            + N' WITH PASSWORD = N''' + REPLACE(@pwd, N'''', N'''''') + N''''
            + N', DEFAULT_DATABASE = ' + QUOTENAME(@db)
            + N', DEFAULT_LANGUAGE = ' + QUOTENAME(@lang)
        EXEC (@sql)
        PRINT N'Login ' + @login + N' created.'
    END
    ELSE IF @overwrite = N'True'
    BEGIN
        SET @sql = N'ALTER LOGIN ' + QUOTENAME(@login)
            + N' WITH PASSWORD = N''' + REPLACE(@pwd, N'''', N'''''') + N''''
        EXEC (@sql)
        PRINT N'Password of login ' + @login + N' replaced.'
    END
    ELSE
        RAISERROR (N'Login %s exists already and its password may not be replaced.', 16, 1, @login)
END
ELSE
    PRINT N'Login ' + @login + N' left unchanged.'
GO
