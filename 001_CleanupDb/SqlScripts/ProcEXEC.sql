-- Run by CleanupDb on the line's result database: deletes the expired results in one run of
-- the deletion procedure that DbControl's deletion calls too; @del = 0 deletes the number of
-- units that DbControl's deletion settings keep in DeleteParameters.
PRINT 'CleanupDb: deleting expired results';
EXEC dbo.DeleteData @del = 0;
PRINT 'CleanupDb: deletion finished';
