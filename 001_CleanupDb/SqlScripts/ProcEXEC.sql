-- Run by CleanupDb on the line's result database: deletes the expired results in one run of
-- the deletion procedure that DbControl's deletion calls too.
PRINT 'CleanupDb: deleting expired results';
EXEC dbo.DeleteData @del = 10000;
PRINT 'CleanupDb: deletion finished';
