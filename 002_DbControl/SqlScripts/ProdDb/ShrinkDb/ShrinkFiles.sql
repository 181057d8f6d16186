-- Shrink step 4: releases the free space of the current database's files. No placeholders.
DBCC SHRINKDATABASE (0) WITH NO_INFOMSGS
GO
