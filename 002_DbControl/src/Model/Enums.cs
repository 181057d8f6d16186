/*
 * Enumerations shared by the model for log levels, schedule and time units, filter modes, logon
 * kinds, task and archive kinds, database kinds and SQL object kinds. Every enum starts at 1, so
 * the default value 0 is never a named member.
 */
namespace DbControl.Model
{
    /// <summary>
    /// Values rise with verbosity, from None 1 to All 4.
    /// </summary>
    public enum LogMessageType
    {
        None = 1,
        ErrorsOnly = 2,
        ErrorsAndWarnings = 3,
        All = 4
    }

    public enum TaskInterval
    {
        Daily = 1,
        Weekly = 7,
        Monthly = 30
    }

    public enum TimeInterval
    {
        Minutes = 1,
        Hours = 2,
        Days = 3
    }

    public enum FilterType
    {
        Prior = 1,
        Within = 2,
        InBetween = 3
    }

    public enum TaskLogon
    {
        Service4User = 1,
        Password = 2
    }

    public enum TaskType
    {
        CleanupDb = 1,
        ManageFiles = 2
    }

    public enum ArchiveType
    {
        Backup = 1,
        Deletion = 2
    }

    public enum ArchiveTask
    {
        Copy = 1,
        Move = 2,
        Delete = 3
    }
    
    public enum QuavoriaDbType
    {
        ResultDb = 1,
        ParamDb = 2
    }

    public enum SqlObjectType
	{
        Tables = 1,
        Procedures = 2,
        Views = 3
	}
}
