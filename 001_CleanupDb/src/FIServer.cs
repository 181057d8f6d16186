/*
 * Numeric codes for three database kinds and two task kinds.
 */
using System.Xml.Serialization;

namespace CleanupDb
{
    public enum QuavoriaDbType
    {
        ResultDb = 1,
        ParamDb = 2,
        PersistenceDb = 3
    }

    public enum TaskType
    {
        CleanupDb = 1,
        ManageFiles = 2
    }
}
