/*
 * Describes one SQL Server database connection and caches what was read from it: the table,
 * procedure and view lists, their DataSets and a DbPropertiesObject. The connection-related
 * setters write through to SqlConStringBuilder, so the builder stays in step only while values are
 * changed through these setters rather than on the builder directly. Instances come from the
 * static factories or a subclass, because the constructor is protected. The constructor must
 * create the builder before any mirrored property is set.
 */
using System.Data;
using System.Data.SqlClient;

namespace DbControl.Model
{
    public class DbObject
    {
        private string name;
        private int connectTimeout;
        private string initialCatalog;
        private string dataSource;
        private string user;
        private string password;
        private bool integratedSecurity;
        private bool isValidConnection;
        private string line;
        private QuavoriaDbType databaseType;

        public string Name
        {
            get { return name; }
            set
            {
                if (value == name) return;
                name = value;
            }
        }
        public int ConnectTimeout
        {
            get { return connectTimeout; }
            set
            {
                // Equal values return early and leave the builder untouched. The constructor moves
                // the field from 0 to 10, so the builder does receive 10, while the factories'
                // second assignment of 10 is skipped.
                if (value == connectTimeout) return;
                connectTimeout = value;
                SqlConStringBuilder.ConnectTimeout = value;
            }
        }
        public string InitialCatalog
        {
            get { return initialCatalog; }
            set
            {
                if (value == initialCatalog) return;
                initialCatalog = value;
                SqlConStringBuilder.InitialCatalog = value;
            }
        }
        public string DataSource
        {
            get { return dataSource; }
            set
            {
                if (value == dataSource) return;
                dataSource = value;
                SqlConStringBuilder.DataSource = value;
            }
        }
        public string User
        {
            get { return user; }
            set
            {
                // The field starts null, so a null serverUser from a factory matches it and never
                // reaches the builder's UserID.
                if (value == user) return;
                user = value;
                SqlConStringBuilder.UserID = value;
            }
        }
        public string Password
        {
            get { return password; }
            set
            {
                // Same guard as User: a null serverPassword is skipped, leaving the builder's
                // Password unset.
                if (value == password) return;
                password = value;
                SqlConStringBuilder.Password = value;
            }
        }

        public bool IntegratedSecurity
        {
            get { return integratedSecurity; }
            set
            {
                // The field starts false, so passing false leaves the builder at
                // SqlConnectionStringBuilder's own default of false.
                if (value == integratedSecurity) return;
                integratedSecurity = value;
                SqlConStringBuilder.IntegratedSecurity = value;
            }
        }

        /// <summary>
        /// IsValidConnection, Line, DatabaseType and Name are only stored and are never written to
        /// the builder.
        /// </summary>
        public bool IsValidConnection
        {
            get { return isValidConnection; }
            set
            {
                if (value == isValidConnection) return;
                isValidConnection = value;
            }
        }

        public string Line
        {
            get { return line; }
            set
            {
                if (value == line) return;
                line = value;
            }
        }

        public QuavoriaDbType DatabaseType
        {
            get { return databaseType; }
            set
            {
                if (value == databaseType) return;
                databaseType = value;
            }
        }

        /// <summary>
        /// Replacing the builder here does not copy the current field values into it. Later setters
        /// also skip values equal to the fields, so the new builder can lack them.
        /// </summary>
        public SqlConnectionStringBuilder SqlConStringBuilder { get; set; }
        public DbTableObjectList TableList { get; set; }
        public SqlObjectList ProcedureList { get; set; }
        public SqlObjectList ViewList { get; set; }
        public DataSet Tables { get; set; }
        public DataSet Procedures { get; set; }
        public DataSet Views { get; set; }
        public DbPropertiesObject Properties { get; set; }

        public static DbObject CreateNewDb()
        {
            return new DbObject();
        }

        /// <summary>
        /// Name and InitialCatalog both take databaseName. The timeout of 10 equals the
        /// constructor's value, so the guard skips that assignment.
        /// </summary>
        public static DbObject CreateDbObject(string dataSource, string databaseName, bool integratedSecurity,
            string serverUser = null, string serverPassword = null)
        {
            return new DbObject
            {
                Name = databaseName,
                InitialCatalog = databaseName,
                DataSource = dataSource,
                User = serverUser,
                Password = serverPassword,
                IntegratedSecurity = integratedSecurity,
                ConnectTimeout = 10,
            };
        }

        /// <summary>
        /// Same as the other factory, plus Line and DatabaseType, which stay outside the connection
        /// string.
        /// </summary>
        public static DbObject CreateDbObject(string dataSource, string databaseName, string line, QuavoriaDbType databaseType, 
            bool integratedSecurity,
            string serverUser = null, string serverPassword = null)
        {
            return new DbObject
            {
                DataSource = dataSource,
                Name = databaseName,
                InitialCatalog = databaseName,
                Line = line,
                DatabaseType = databaseType,
                User = serverUser,
                Password = serverPassword,
                IntegratedSecurity = integratedSecurity,
                ConnectTimeout = 10,
            };
        }

        protected DbObject()
        {
            // Must come before the ConnectTimeout assignment below, because that setter writes to
            // SqlConStringBuilder and would throw NullReferenceException on a null builder.
            SqlConStringBuilder = new SqlConnectionStringBuilder();
            ConnectTimeout = 10;
            // Lists and DataSets start empty rather than null, so callers can add to or read them
            // without null checks.
            TableList = new DbTableObjectList();
            ProcedureList = new SqlObjectList();
            ViewList = new SqlObjectList();
            Tables = new DataSet();
            Procedures = new DataSet();
            Views = new DataSet();
            Properties = new DbPropertiesObject();
        }
    }
}
