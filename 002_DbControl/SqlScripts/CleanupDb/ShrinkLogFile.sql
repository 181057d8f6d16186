-- Shrinks the log file of the current result database. No placeholders.
-- Sent as one command: no GO in this file.
DECLARE @logFile sysname
SELECT TOP 1 @logFile = name FROM sys.database_files WHERE type = 1 ORDER BY file_id
IF @logFile IS NOT NULL
    DBCC SHRINKFILE (@logFile) WITH NO_INFOMSGS
