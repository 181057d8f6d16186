/*
 * Static SQL Server helpers, each of which opens its own short-lived connection from a connection
 * string or builder. The script runners either send a whole file as one command or split it into
 * batches at GO lines. They set the connection's application name to the script name, so server
 * messages routed through con_InfoMessage onto the UI dispatcher show which script sent them. The
 * catalog helpers list user tables, load their empty schemas into one DataSet with one mapping per
 * table, refill single tables, and check whether tables, columns or databases exist. Most failures
 * inside the try blocks are shown with UiMessage and the method returns a default value; the
 * shrink and delete script runners also rethrow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace DbControl.Model
{
    static class SqlDbObjectsAccess
    {
        public static void ShrinkLogfile(SqlConnectionStringBuilder SqlConStringBuilder)
        {            
            // Apart from the connection string, only the builder's catalog name is used: the log's
            // logical file name is taken to be that name plus "_Log". For catalog "Plant" the
            // command is DBCC SHRINKFILE (Plant_Log).
            SqlConnection con = new SqlConnection(SqlConStringBuilder.ConnectionString);
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = con;
                cmd.CommandText = "DBCC SHRINKFILE (" + SqlConStringBuilder.InitialCatalog + "_Log)";

                con.Open();
                cmd.ExecuteNonQuery();
                con.Close();

                // The success message is shown only after ExecuteNonQuery has returned without an
                // exception.
                UiMessage.Display(SqlConStringBuilder.InitialCatalog + LangResource.LangResource.SqlMsgLogShrinkSuccess, "", UiMessage.eType.Info);
            }
            catch (Exception ex)
            {
                // The details text is appended, with the exception message passed separately.
                UiMessage.Display(SqlConStringBuilder.InitialCatalog + LangResource.LangResource.SqlMsgLogShrinkFail + LangResource.LangResource.AppMsgDetails, ex.Message, UiMessage.eType.Warning);
            }
            finally
            {
                // This close matters when a failure happens between Open and Close; on success the
                // connection is already closed.
                if (con.State == ConnectionState.Open)
                    con.Close();
            }            
        }
        
        /// <summary>
        /// Formats every server message as "database: application: text". The script runners set
        /// the application name to the script's file name, so a message reads like "MyDb: Setup:
        /// text".
        /// </summary>
        static void con_InfoMessage(object obj, SqlInfoMessageEventArgs e)
        {
            string dbName = (obj as SqlConnection).Database;
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder((obj as SqlConnection).ConnectionString);
            string appName = builder.ApplicationName;
            string msg = dbName + ": " + appName + ": " + e.Message;
            
            // Only the first error's severity decides where the message goes. Above 10 it is shown
            // as an error through both UiMessage and UiResult; exactly 5 goes only to UiResult as
            // info; any other value goes to both as info. BeginInvoke queues each display on the
            // application's dispatcher instead of running it inside the event.
            if (e.Errors[0].Class > 10)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() => UiMessage.Display("", msg, UiMessage.eType.Error)));
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() => UiResult.Display(e.Errors[0].Class, msg, UiResult.eType.Error)));
            }
            else if (e.Errors[0].Class == 5)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() => UiResult.Display(e.Errors[0].Class, msg, UiResult.eType.Info)));
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() => UiMessage.Display("", msg, UiMessage.eType.Info)));
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() => UiResult.Display(e.Errors[0].Class, msg, UiResult.eType.Info)));
            }
        }

        /// <summary>
        /// Sends the whole file as a single command with a 1800-second (30 minute) timeout and does
        /// not split at GO lines. GO is not T-SQL, so a script that uses it as a batch separator
        /// has to go through ExecuteScript.
        /// </summary>
        public static void RunSqlScript(string conString, string path)
        {           
            SqlConnection con     = new SqlConnection(conString);
            con.InfoMessage += new SqlInfoMessageEventHandler(con_InfoMessage);
            // With this set, server errors of severity 16 or below are raised as InfoMessage
            // events rather than exceptions. The remaining statements keep running and
            // con_InfoMessage reports these errors; only more severe errors reach the catch block.
            con.FireInfoMessageEventOnUserErrors = true;

            SqlCommand cmd       = new SqlCommand();
            cmd.Connection       = con;
            cmd.CommandTimeout   = 1800;

            try
            {
        	    FileInfo file1   = new FileInfo(path);
                String   script1 = File.ReadAllText(file1.FullName);
                cmd.CommandText  = script1;
                con.Open();
                cmd.ExecuteNonQuery();
                con.Close();      	
            }
            catch (Exception ex)
            {
                // The error names the script by its file name without folder or extension, so
                // "C:\Scripts\Init.sql" gives "Init".
                string script1 = System.IO.Path.GetFileNameWithoutExtension(path);
                UiMessage.Display(LangResource.LangResource.SqlMsgScriptError + script1, ex.Message, UiMessage.eType.Error);
            }
            finally
            {
                if (con.State == ConnectionState.Open) 
                    con.Close();
            }            
        }

        /// <summary>
        /// Collects the next batch into sqlCommand, ending at a line that is exactly "GO" after
        /// trimming or at the end of the file. Returns true when a batch was read, so text after
        /// the last GO is returned as the last batch.
        /// </summary>
        private static bool GetNextCommand(StreamReader sr, StringBuilder sqlCommand)
        {
            try
            {                
                // Empties the caller's builder, so each call starts a fresh batch while the same
                // buffer is reused.
                sqlCommand.Length = 0;

                for (string line = sr.ReadLine(); line != null; line = sr.ReadLine())
                {                    
                    // Trimming drops indentation and lets the GO test ignore surrounding spaces.
                    // The test still compares the whole line and is case-sensitive, so lines such
                    // as "go" or "GO 2" stay in the batch as SQL text.
                    line = line.Trim();

                    if (line == "GO")
                    {                        
                        return true;
                    }

                    // Blank lines are skipped, so a file that has only blank lines after its last
                    // GO produces no further batch.
                    if (line == "")
                    {                                                
                        continue;
                    }
                    
                    sqlCommand.Append(line);
                    sqlCommand.Append("\r\n");
                }

                // Reached at end of file: it returns true only if text remains after the last GO.
                // For example, "A", "GO", "B" yields batch A, then batch B, then false.
                return sqlCommand.Length > 0;
            }
            catch(Exception ex)
            {
                // A read error ends the batching as if the file had ended, and the exception text
                // is not shown anywhere.
                string strEx = ex.ToString();
            }

            return false;
        }

        /// <summary>
        /// Runs each batch on the already open connection, after text placeholder
        /// replacement when parameters are given.
        /// </summary>
        private static void ExecuteSqlCommandsFromSqlScript(StreamReader sr, SqlConnection connection, int commandTimeOut, 
                                                            SortedList<string, string> parameters = null)
        {
            // Each GetNextCommand call refills this one builder. Batches run in file order on the
            // caller's already open connection, and an exception from any batch leaves the loop
            // and reaches the caller, so later batches are not run.
            StringBuilder sqlCommand = new StringBuilder();

            while (GetNextCommand(sr, sqlCommand))
            {
                string cmd = sqlCommand.ToString();

                if (parameters != null)
                    cmd = InjectParameters(cmd, parameters);                

                SqlCommand sqlDbCommand = new SqlCommand(cmd, connection);
                // The timeout applies to each batch separately, not to the script as a whole.
                sqlDbCommand.CommandTimeout = commandTimeOut;                
                sqlDbCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same loop as the other overload, plus binding the given SqlParameter objects to every
        /// batch. The script text can then use them as real query parameters alongside the text
        /// placeholders.
        /// </summary>
        private static void ExecuteSqlCommandsFromSqlScript(StreamReader sr, SqlConnection connection, int commandTimeOut, 
                                                            List<SqlParameter> cmdParameters = null,
                                                            SortedList<string, string> parameters = null)
        {
            StringBuilder sqlCommand = new StringBuilder();            

            while (GetNextCommand(sr, sqlCommand))
            {
                string cmd = sqlCommand.ToString();

                if (parameters != null)
                    cmd = InjectParameters(cmd, parameters);                

                SqlCommand sqlDbCommand = new SqlCommand(cmd, connection);

                // bind the parameters to the command.
                if (cmdParameters != null)
                    foreach (var param in cmdParameters)
                        sqlDbCommand.Parameters.Add(param);

                sqlDbCommand.CommandTimeout = commandTimeOut;
                // Clearing after execution is needed because a SqlParameter can belong to only one
                // parameter collection at a time; without it, adding the same objects to the next
                // batch's command would throw.
                sqlDbCommand.ExecuteNonQuery();

                // release the parameters so they can be bound to the next command
                sqlDbCommand.Parameters.Clear();
            }
        }

        /// <summary>
        ///     Replace the input string to set values.
        /// </summary>
        /// <param name="command">SQL command string as given in the Setting file.</param>
        /// <param name="parameters">dictionary which holds the variable and string values for the query.</param>
        /// <returns></returns>
        private static string InjectParameters(string Command, SortedList<string, string> parameters)
        {
            // Each key is replaced as plain text wherever it occurs, in the sorted order of the
            // keys. A key that is the start of another key is therefore applied first: with "@Db"
            // and "@DbName", the text "@DbName" becomes the value of "@Db" followed by "Name".
            string CommandString = Command;
            foreach (var parameter in parameters)
            {
                CommandString = CommandString.Replace(parameter.Key, parameter.Value);
            }
            return CommandString;
        }

        /// <summary>
        /// Runs a GO-separated script file on a new connection, with a 3600-second (one hour)
        /// timeout per batch. It returns true even after a failure, which is only reported through
        /// the UI dispatcher.
        /// </summary>
        public static bool ExecuteScript(string conString, string path, SortedList<string, string> parameters = null)
        {            
            StreamReader sr = null;
            SqlConnection con = null;

            try
            {
                // extract file name from file path
                var scriptFile = System.IO.Path.GetFileNameWithoutExtension(path);

                // create database connection string with information about the file
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(conString);
                // The script's file name becomes the connection's application name, which
                // con_InfoMessage puts into every server message.
                builder.ApplicationName = scriptFile;

                // The file is decoded as code page 1252 (Windows-1252) unless the reader finds a
                // byte order mark at its start.
                sr = new StreamReader(path, Encoding.GetEncoding(1252));

                con = new SqlConnection(builder.ConnectionString);
                con.InfoMessage += new SqlInfoMessageEventHandler(con_InfoMessage);
                con.FireInfoMessageEventOnUserErrors = true;
                con.Open();

                // With four arguments this call resolves to the overload that does no SqlParameter
                // binding.
                ExecuteSqlCommandsFromSqlScript(sr, con, 3600, parameters);
            }
            catch(Exception ex)
            {
                var script = System.IO.Path.GetFileNameWithoutExtension(path);
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() => UiMessage.Display("An error occurred trying to run the script '" + script + "'", ex.Message, UiMessage.eType.Error)));                
            }
            finally
            {
                // The finally block closes the reader and the connection on both the success path
                // and the failure path.
                if(sr != null)
                    sr.Close();

                if (con != null && con.State == ConnectionState.Open)
                    con.Close();
            }
            return true;
        }

        /// <summary>
        /// Same steps as ExecuteScript, but with a 36000-second (ten hour) timeout per batch. After
        /// reporting a failure it closes the reader and connection and rethrows, so the caller sees
        /// the exception. The finally block then repeats the closes, and closing an already closed
        /// reader again has no effect.
        /// </summary>
        public static bool ExecuteScriptShrinkDb(string conString, string path, SortedList<string, string> parameters = null)
        {
            StreamReader sr = null;
            SqlConnection con = null;

            try
            {
                // extract file name from file path
                var scriptFile = System.IO.Path.GetFileNameWithoutExtension(path);

                // create database connection string with information about the file
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(conString);
                builder.ApplicationName = scriptFile;

                sr = new StreamReader(path, Encoding.GetEncoding(1252));

                con = new SqlConnection(builder.ConnectionString);
                con.InfoMessage += new SqlInfoMessageEventHandler(con_InfoMessage);
                con.FireInfoMessageEventOnUserErrors = true;
                con.Open();

                ExecuteSqlCommandsFromSqlScript(sr, con, 36000, parameters);
            }
            catch(Exception ex)
            {
                var script = System.IO.Path.GetFileNameWithoutExtension(path);
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() => UiMessage.Display("An error occurred trying to run the script '" + script + "'", ex.Message, UiMessage.eType.Error)));                                
                
                if (sr != null)
                    sr.Close();

                if (con != null && con.State == ConnectionState.Open)
                    con.Close();

                // A bare throw keeps the original exception and its stack trace; true is returned
                // only when no exception occurred.
                throw;
            }
            finally
            {
                if(sr != null)
                    sr.Close();

                if (con != null && con.State == ConnectionState.Open)
                    con.Close();
            }
            return true;
        }

        /// <summary>
        /// Works like ExecuteScriptShrinkDb, including the 36000-second timeout and the rethrow. It
        /// also binds cmdParameters to every batch through the second
        /// ExecuteSqlCommandsFromSqlScript overload.
        /// </summary>
        public static bool ExecuteScriptDeleteDb(string conString, string path, List<SqlParameter> cmdParameters = null, SortedList<string, string> parameters = null)
        {
            StreamReader sr = null;
            SqlConnection con = null;

            try
            {
                // extract file name from file path
                var scriptFile = System.IO.Path.GetFileNameWithoutExtension(path);

                // create database connection string with information about the file
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(conString);
                builder.ApplicationName = scriptFile;

                sr = new StreamReader(path, Encoding.GetEncoding(1252));

                con = new SqlConnection(builder.ConnectionString);
                con.InfoMessage += new SqlInfoMessageEventHandler(con_InfoMessage);
                con.FireInfoMessageEventOnUserErrors = true;
                con.Open();

                // Either parameter kind may be null, and the step that uses it is then skipped for
                // every batch.
                ExecuteSqlCommandsFromSqlScript(sr, con, 36000, cmdParameters, parameters);
            }
            catch(Exception ex)
            {
                var script = System.IO.Path.GetFileNameWithoutExtension(path);
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() => UiMessage.Display("An error occurred trying to run the script '" + script + "'", ex.Message, UiMessage.eType.Error)));
                
                if (sr != null)
                    sr.Close();

                if (con != null && con.State == ConnectionState.Open)
                    con.Close();

                throw;
            }
            finally
            {
                if(sr != null)
                    sr.Close();

                if (con != null && con.State == ConnectionState.Open)
                    con.Close();
            }
            return true;
        }

        /// <summary>
        /// Returns the file's whole text. After a failed read it shows an error and returns an
        /// empty string, so an empty result can mean either an empty file or a failure.
        /// </summary>
        public static string ReadScript(string path)
        {
            try
            {
                FileInfo file = new FileInfo(path);
                String script = File.ReadAllText(file.FullName);
                return script;
            }                
            catch (Exception e)
            {
                var file = System.IO.Path.GetFileNameWithoutExtension(path);
                string msg = LangResource.LangResource.SqlMsgScript + file + LangResource.LangResource.SqlMsgScriptFail + LangResource.LangResource.AppMsgDetails;
                UiMessage.Display(msg, file + ": " + e.Message, UiMessage.eType.Error);
                return "";
            }
        }

        /// <summary>
        /// Lists user tables (type 'U') with their owner schema and row count. The join with IndId
        /// &lt; 2 keeps one sysindexes row per table: the heap entry (0) or the clustered index
        /// entry (1), whose Rows value holds the table's row count. On failure the list keeps
        /// whatever was read before the error.
        /// </summary>
        public static DbTableObjectList GetDbTableObjectList(SqlConnectionStringBuilder SqlConStringBuilder)
        {
            DbTableObjectList objectList = new DbTableObjectList();

            SqlDataReader DbReader;
            SqlConnection con = new SqlConnection(SqlConStringBuilder.ConnectionString);

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.CommandText = "SELECT sysobjects.Name, SCHEMA_NAME(uid) As Owner, sysindexes.Rows FROM sysobjects INNER JOIN sysindexes ON sysobjects.id = sysindexes.id WHERE type = 'U' AND sysindexes.IndId < 2 ORDER BY sysobjects.Name";

            try
            {
                con.Open();
                DbReader = cmd.ExecuteReader();

                while (DbReader.Read())
                {
                    // Columns are read by position in the SELECT order: name, owner, row count.
                    DbTableObject myDbObj = new DbTableObject(DbReader.GetString(0), DbReader.GetString(1), DbReader.GetInt32(2));
                    objectList.Objects.Add(myDbObj);
                }
            }
            catch (Exception e)
            {
                string msg = SqlConStringBuilder.InitialCatalog + LangResource.LangResource.SqlMsgTableFail + LangResource.LangResource.AppMsgDetails;
                UiMessage.Display(msg, "SqlTableDbObjectsAccess: " + e.Message, UiMessage.eType.Error);
            }
            finally
            {
                con.Close();
            }
            return objectList;
        }

        /// <summary>
        /// Builds one SELECT TOP(0) per table, so the batch returns each table's columns but no
        /// rows. Tables dbo.A and dbo.B give "SELECT TOP(0) * FROM dbo.[A];SELECT TOP(0) * FROM
        /// dbo.[B];", and an empty list gives an empty string.
        /// </summary>
        public static string GetTableSchemaString(DbTableObjectList objectList)
        {
            string SelectCmd = "";
            foreach (DbTableObject TableObject in objectList.Objects)
            {
                SelectCmd += "SELECT TOP(0) * FROM " + TableObject.Owner + ".[" + TableObject.Name + "];";
            }
            return SelectCmd;
        }

        /// <summary>
        /// Maps the adapter's default result-set names to table names in list order: the first
        /// result set is "Table", then "Table1", "Table2". With tables A, B and C these map to A, B
        /// and C. The order must match GetTableSchemaString so that each DataTable gets its own
        /// table's schema.
        /// </summary>
        public static void GetTableMappings(SqlDataAdapter DbAdapter, DbTableObjectList objectList)
        {
            int objectcount = 0;
            foreach (DbTableObject TableObject in objectList.Objects)
            {
                string nameInDataset = "Table";
                if (objectcount > 0) nameInDataset += objectcount.ToString();
                DbAdapter.TableMappings.Add(nameInDataset, TableObject.Name);
                objectcount++;
            }
        }

        /// <summary>
        /// Loads every user table's columns, types and keys into one DataSet with no rows, each
        /// DataTable named after its database table. GetDataSetTableWithTopN and GetDataSetTable
        /// then refill these tables by name.
        /// </summary>
        public static DataSet GetTablesDataSetWithSchema(SqlConnectionStringBuilder SqlConStringBuilder)
        {
            DataSet resultDataSet = new DataSet();
            SqlConnection con = new SqlConnection(SqlConStringBuilder.ConnectionString);
            // The listing uses its own connection and shows its own error. A failed listing gives
            // an empty list, hence an empty command, which the check below turns into an empty
            // DataSet.
            DbTableObjectList objectList = GetDbTableObjectList(SqlConStringBuilder);

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            
            try
            {
                cmd.CommandText = GetTableSchemaString(objectList);

                if (!string.IsNullOrEmpty(cmd.CommandText))
                {
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd);

                    GetTableMappings(dataAdapter, objectList);
                    // AddWithKey also copies primary key and constraint information into the
                    // schema, not just column names and types.
                    dataAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    // Fill opens the closed connection itself and closes it again afterwards.
                    dataAdapter.Fill(resultDataSet);
                }
            }
            catch (Exception e)
            {
                string msg = LangResource.LangResource.SqlMsgTableDsFail + LangResource.LangResource.AppMsgDetails;
                UiMessage.Display(msg, "SqlDbObjectsAccess: " + e.Message, UiMessage.eType.Error);
            }
            finally
            {
                con.Close();
            }

            return resultDataSet;

        }

        /// <summary>
        /// Replaces the rows of the named DataTable inside dataSet with at most TopN rows; with
        /// TopN 100 and no ORDER BY, it loads any 100 rows. The table must already be in dataSet,
        /// as GetTablesDataSetWithSchema creates it; otherwise Clear fails and the general error is
        /// shown. On failure a new empty DataTable that is not part of dataSet is returned.
        /// </summary>
        public static DataTable GetDataSetTableWithTopN(SqlConnectionStringBuilder SqlConStringBuilder, DataSet dataSet, string tableName, int TopN)
        {
            DataTable result = new DataTable();
            try
            {
                SqlCommand cmd = new SqlCommand();
                // TopN goes in as a query parameter; only the table name is written into the text,
                // bracketed and escaped.
                cmd.Parameters.AddWithValue("@TopN", TopN);

                cmd.CommandText = "SELECT TOP(@TopN) * FROM [" + EscapeIdentifier(tableName) + "];";

                SqlConnection con = new SqlConnection(SqlConStringBuilder.ConnectionString);
                cmd.Connection = con;

                SqlDataAdapter DbAdapter = new SqlDataAdapter(cmd);
                // Clearing first means Fill loads a fresh set of rows instead of adding them to
                // the rows already loaded.
                dataSet.Tables[tableName].Clear();
                DbAdapter.Fill(dataSet, tableName);
                result = dataSet.Tables[tableName];

            }
            catch (Exception e)
            {
                string msg = LangResource.LangResource.SqlMsgTopNTableFail + LangResource.LangResource.AppMsgDetails;
                UiMessage.Display(msg, "SqlDbObjectsAccess: " + e.Message, UiMessage.eType.Error);
            }
            return result;

        }

        //can be used to clear a table of all records before filling it again
        public static DataTable GetDataSetTable(SqlConnectionStringBuilder SqlConStringBuilder, DataSet dataSet, string tableName)
        {

            // Same refill as GetDataSetTableWithTopN, but with all rows. A name missing from
            // dataSet raises NullReferenceException at Clear, which is reported as a table that
            // does not exist. On failure a new empty table that is not part of dataSet is
            // returned.
            DataTable result = new DataTable();
            try
            {
                SqlCommand cmd = new SqlCommand();

                cmd.CommandText = "SELECT * FROM [" + EscapeIdentifier(tableName) + "];";

                SqlConnection con = new SqlConnection(SqlConStringBuilder.ConnectionString);
                cmd.Connection = con;

                SqlDataAdapter DbAdapter = new SqlDataAdapter(cmd);
                dataSet.Tables[tableName].Clear();
                DbAdapter.Fill(dataSet, tableName);
                result = dataSet.Tables[tableName];

            }
            catch (NullReferenceException)
            {
                string msg = SqlConStringBuilder.InitialCatalog + tableName + LangResource.LangResource.SqlMsgTableNotExist;
                UiMessage.Display(msg, msg, UiMessage.eType.Error);
            }
            catch (Exception e)
            {
                string msg = SqlConStringBuilder.InitialCatalog + LangResource.LangResource.SqlMsgTopNTableFail + LangResource.LangResource.AppMsgDetails;
                UiMessage.Display(msg, msg + e.Message, UiMessage.eType.Error);
            }
            return result;
        }

        /// <summary>
        ///     Get all columns from the specified table.
        /// </summary>
        /// <param name="SqlConStringBuilder">Sql connection info.</param>
        /// <param name="tableName">Name of table that the columns should be retrieved from.</param>
        /// <returns></returns>
        public static DataTable GetDataTable(SqlConnectionStringBuilder SqlConStringBuilder, string tableName)
        {
            // Unlike the DataSet methods, this fills a new standalone DataTable with all rows and
            // names it after the table. A table missing on the server shows up as a SQL error from
            // Fill and is reported by the general catch.
            DataTable result = new DataTable();
            try
            {
                SqlCommand cmd = new SqlCommand();

                cmd.CommandText = "SELECT * FROM [" + EscapeIdentifier(tableName) + "];";

                SqlConnection con = new SqlConnection(SqlConStringBuilder.ConnectionString);
                cmd.Connection = con;

                SqlDataAdapter DbAdapter = new SqlDataAdapter(cmd);
                DbAdapter.Fill(result);

                result.TableName = tableName;
            }
            catch (NullReferenceException)
            {
                string msg = SqlConStringBuilder.InitialCatalog + tableName + LangResource.LangResource.SqlMsgTableNotExist;
                UiMessage.Display(msg, msg, UiMessage.eType.Error);
            }
            catch (Exception e)
            {
                string msg = SqlConStringBuilder.InitialCatalog + LangResource.LangResource.SqlMsgTopNTableFail + LangResource.LangResource.AppMsgDetails;
                UiMessage.Display(msg, msg + e.Message, UiMessage.eType.Error);
            }
            return result;

        }

        /// <summary>
        ///     Get all columns from specified table and order the result on the specified column.
        /// </summary>
        /// <param name="SqlStringBuilder">Sql connection info.</param>
        /// <param name="tableName">Name of table that the columns should be retrieved from.</param>
        /// <param name="colName">Name of column that the result will be order by.</param>
        /// <returns></returns>
        public static DataTable GetDataTable(SqlConnectionStringBuilder SqlStringBuilder, string tableName, string colName)
        {
            // Same as the two-argument overload, but the rows are sorted ascending by colName,
            // which is bracketed and escaped like the table name.
            DataTable result = new DataTable();
            try
            {
                SqlCommand cmd = new SqlCommand();

                cmd.CommandText = "SELECT * FROM [" + EscapeIdentifier(tableName) + "] ORDER BY [" + EscapeIdentifier(colName) + "];";

                SqlConnection con = new SqlConnection(SqlStringBuilder.ConnectionString);
                cmd.Connection = con;

                SqlDataAdapter DbAdapter = new SqlDataAdapter(cmd);
                DbAdapter.Fill(result);

                result.TableName = tableName;
            }
            catch (NullReferenceException)
            {
                string msg = SqlStringBuilder.InitialCatalog + tableName + LangResource.LangResource.SqlMsgTableNotExist;
                UiMessage.Display(msg, msg, UiMessage.eType.Error);
            }
            catch (Exception e)
            {
                string msg = SqlStringBuilder.InitialCatalog + LangResource.LangResource.SqlMsgTableError + LangResource.LangResource.AppMsgDetails;
                UiMessage.Display(msg, msg + e.Message, UiMessage.eType.Error);
            }
            return result;

        }

        private static string EscapeIdentifier(string name)
        {
            // Doubles each closing bracket so the name stays a single bracketed identifier: "a]b"
            // becomes [a]]b] in the query. It does not add the outer brackets, which callers write
            // around the result; a null name stays null.
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// ExecuteScalar returns null when no row matches, and Convert.ToInt32(null) gives 0, so a
        /// missing table yields false. A null name is sent as an empty string.
        /// </summary>
        public static bool DatabaseTableExists(SqlConnectionStringBuilder SqlConStringBuilder, string tableName)
        {
            bool result = false;

            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection(SqlConStringBuilder.ConnectionString);

            cmd.CommandText = "SELECT object_id FROM sys.objects WHERE type = 'U' AND name = @tableName;";
            cmd.Parameters.AddWithValue("@tableName", tableName ?? string.Empty);
            cmd.Connection = con;

            try
            {
                con.Open();
                if (Convert.ToInt32(cmd.ExecuteScalar()) != 0) result = true;
                con.Close();
            }
            catch (Exception e)
            {
                string msg = LangResource.LangResource.SqlMsgTableExistError + LangResource.LangResource.AppMsgDetails;
                UiMessage.Display(msg, "SqlDbObjectsAccess: " + e.Message, UiMessage.eType.Error);

            }
            finally
            {
                con.Close();
            }
            return result;
        }

        /// <summary>
        /// Same pattern for a column. The subquery looks the object up by name without a type
        /// filter, so a column of a view with that name also counts. column_id starts at 1, so any
        /// match gives true.
        /// </summary>
        public static bool DatabaseColumExists(SqlConnectionStringBuilder SqlConStringBuilder, string tableName, string colName)
        {
            bool result = false;

            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection(SqlConStringBuilder.ConnectionString);

            cmd.CommandText = "SELECT column_id FROM sys.columns WHERE object_id = (SELECT object_id FROM sys.objects " +
                              "WHERE name = @tableName) AND name = @colName";
            cmd.Parameters.AddWithValue("@tableName", tableName ?? string.Empty);
            cmd.Parameters.AddWithValue("@colName", colName ?? string.Empty);
            cmd.Connection = con;

            try
            {
                con.Open();
                if (Convert.ToInt32(cmd.ExecuteScalar()) != 0) result = true;
                con.Close();
            }
            catch (Exception e)
            {
                string msg = LangResource.LangResource.SqlMsgTableExistError + LangResource.LangResource.AppMsgDetails;
                UiMessage.Display(msg, "SqlDbObjectsAccess: " + e.Message, UiMessage.eType.Error);
            }
            finally
            {
                con.Close();
            }
            return result;
        }

        /// <summary>
        /// Looks the name up in master's list of databases on the given connection.
        /// Convert.ToString(null) is an empty string, so no match gives false; a failure also gives
        /// false after it is shown.
        /// </summary>
        public static bool DatabaseExists(string DbConnectionString, string DbName)
        {
            SqlConnection con = new SqlConnection();
            con.ConnectionString = DbConnectionString;
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;

            // set command to the master database
            cmd.CommandText = "SELECT name FROM master.dbo.sysdatabases WHERE name = @DbName";
            cmd.Parameters.AddWithValue("@DbName", DbName ?? string.Empty);

            try
            {
                con.Open();
                string result = Convert.ToString(cmd.ExecuteScalar());
                con.Close();

                if (string.IsNullOrEmpty(result))
                    return false;
                else
                    return true;
            }
            catch (Exception ex)
            {
                UiMessage.Display("SqlDbObjectsAccess: " + ex.Message, "SqlDbObjectsAccess: " + ex.Message, UiMessage.eType.Error);
                return false;
            }
            finally
            {
                // close connection
                if (con.State == ConnectionState.Open)
                    con.Close();
            }
        }

        /// <summary>
        /// Copies the table's columns into a new observable collection; the DataColumn objects are
        /// the table's own, not copies.
        /// </summary>
        public static ObservableCollection<DataColumn> GetColumnCollectionFromTable(DataTable table)
        {
            ObservableCollection<DataColumn> dcCollection = new ObservableCollection<DataColumn>();
            foreach (DataColumn dc in table.Columns)
                dcCollection.Add(dc);

            return dcCollection;
        }

        /// <summary>
        /// Returns true only when TimeLimitsOfTypes has a BenchId column and at least one row with
        /// a non-null BenchId. The count query runs only after the column check succeeds, because a
        /// query naming a missing column would fail.
        /// </summary>
        public static bool CleanupDbTypeAndBench(string SqlConnectionString)
        {
            bool bIsBenchIdColumnExist = false;

            SqlCommand cmd = new SqlCommand();
            SqlConnection con = new SqlConnection(SqlConnectionString);

            cmd.CommandText = "SELECT column_id FROM sys.columns WHERE object_id = (SELECT object_id FROM sys.objects " +
                              "WHERE name = 'TimeLimitsOfTypes') AND name = 'BenchId'";
            cmd.Connection = con;

            SqlCommand benchcmd = new SqlCommand();
            benchcmd.CommandText = "SELECT Count(BenchId) FROM TimeLimitsOfTypes WHERE BenchId IS NOT NULL";
            benchcmd.Connection = con;

            try
            {
                con.Open();
                if (Convert.ToInt32(cmd.ExecuteScalar()) != 0)
                {
                    if (Convert.ToInt32(benchcmd.ExecuteScalar()) != 0)
                        bIsBenchIdColumnExist = true;
                }
                con.Close();
            }
            catch (Exception e)
            {
                string msg = LangResource.LangResource.SqlMsgTableExistError + LangResource.LangResource.AppMsgDetails;
                UiMessage.Display(msg, e.Message, UiMessage.eType.Error);
            }
            finally
            {
                con.Close();
            }
            return bIsBenchIdColumnExist;
        }

        /// <summary>
        /// Maps the server's major version to a release year. ServerVersion has the form
        /// "##.##.####", so "10.50.1600" gives 10 and thus 2008, and "09.00.1399" gives 2005. Any
        /// other major version, or a failure, yields 0.
        /// </summary>
        public static int SqlServerVersion(SqlConnectionStringBuilder SqlConStringBuilder)
        {
            string version;
            int iVersion = 0;
            
            SqlConnection con = new SqlConnection(SqlConStringBuilder.ConnectionString);
            try
            {
                con.Open();
                version = con.ServerVersion;
                con.Close();

                switch (Convert.ToInt32(version.Substring(0, 2)))
                {
                    case 9:  iVersion = 2005; break;
                    case 10: iVersion = 2008; break;
                    case 11: iVersion = 2012; break;
                    case 12: iVersion = 2014; break;
                    default: break;
                }                
            }
            catch(Exception ex)
            {
                UiMessage.Display("Checking the Sql Server version failed. See info log for details.", ex.Message, UiMessage.eType.Error);
            }
            finally
            {
                if (con.State == ConnectionState.Open)
                    con.Close();
            }
            return iVersion;
        }
    }
}
