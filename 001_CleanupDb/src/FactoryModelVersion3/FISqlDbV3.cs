/*
 * Describes one of a line's databases, whose DatabaseType decides both its InstancePath and its
 * InternalCode: result 3, parameter 4, persistence 5. The server object is not serialized; setting
 * it copies the server's computed DataSource into the DataSource attribute. When the DatabaseType
 * attribute is read back, its setter runs and restores the path and code.
 */
using System.Xml.Serialization;

namespace CleanupDb.FactoryModelVersion3
{
    public class FISqlDbV3 : ISerializableObject
    {
        #region properties
        [XmlIgnore]
        public string InstancePath { get { return instancePath; } set { instancePath = value; } }

        [XmlIgnore]
        public int InternalCode { get { return internalCode; } }

        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }

        [XmlAttribute("Line", DataType = "string")]
        public string Line { get; set; }

        [XmlAttribute("DataSource", DataType = "string")]
        public string DataSource { get; set; }

        [XmlIgnore]
        public FISqlServerV3 SqlServer
        {
            get { return sqlServer; }
            set
            {
                // Returns early on the current value; a new null value throws when DataSource is
                // read from it.
                if (value == sqlServer) { return; }
                sqlServer = value;
                DataSource = sqlServer.DataSource;
            }
        }

        [XmlIgnore]
        public bool CouldConnect
        {
            get { return couldConnect; }
            set { couldConnect = value; }
        }

        /// <summary>
        /// A value other than the three listed is stored but keeps the previous path and code.
        /// </summary>
        [XmlAttribute("DatabaseType")]
        public QuavoriaDbType DatabaseType
        {
            get { return databaseType; }
            set {
                databaseType = value;
                if (value == QuavoriaDbType.ResultDb)
                {
                    InstancePath = "ResultDb";
                    internalCode = 3;
                }
                else if (value == QuavoriaDbType.ParamDb)
                {
                    InstancePath = "ParamDb";
                    internalCode = 4;
                }
                else if (value == QuavoriaDbType.PersistenceDb)
                {
                    InstancePath = "PersistenceDb";
                    internalCode = 5;
                }
            }
        }
        #endregion

        #region fields
        [XmlIgnore]
        private string instancePath;

        [XmlIgnore]
        private int internalCode;

        [XmlIgnore]
        private FISqlServerV3 sqlServer;

        [XmlIgnore]
        private bool couldConnect;

        private QuavoriaDbType databaseType;
        #endregion

        #region constructor / destructor
        /// <summary>
        /// DatabaseType is not set, so InstancePath stays null and InternalCode stays 0 until it
        /// is, or until UpdateInstancePath runs.
        /// </summary>
        public FISqlDbV3()
        {
            SqlServer = new FISqlServerV3();
        }

        public FISqlDbV3(QuavoriaDbType DbType)
        {
            DatabaseType = DbType;
            SqlServer = new FISqlServerV3();
        }

        public FISqlDbV3(string line, QuavoriaDbType DbType)
        {
            Line = line;
            DatabaseType = DbType;
            SqlServer = new FISqlServerV3();
        }

        /// <summary>
        /// DatabaseType is left unset here too, so InstancePath stays null and InternalCode stays
        /// 0.
        /// </summary>
        public FISqlDbV3(string name, string line, FISqlServerV3 sqlServer)
        {
            Name = name;
            Line = line;
            SqlServer = sqlServer;
            DataSource = sqlServer.DataSource;
        }
        #endregion

        #region methods
        /// <summary>
        /// Resets the path to the one of its DatabaseType; "ResultDb" when no type is set.
        /// </summary>
        public void UpdateInstancePath()
        {
            InstancePath = DatabaseType == QuavoriaDbType.ParamDb ? "ParamDb" : DatabaseType == QuavoriaDbType.PersistenceDb ? "PersistenceDb" : "ResultDb";
        }
        #endregion
    }
}
