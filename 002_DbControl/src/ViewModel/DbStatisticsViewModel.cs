/*
 * Gathers size, growth and activity figures for one SQL Server database and exposes them as
 * bindable properties. Name, path and size values pass straight through to the Parent object's
 * Properties, while the measurement figures live in this view model's own fields.
 * ExtractStatistics first counts the data files to pick a query shape. Then, on one open
 * connection, it reads the MainData time span, the daily entry frequency, the last deletion, file
 * sizes, protocol storage and unallocated space, and copies the results into properties, asking
 * the server drive for free space when no edition cap applies. ExtractMeasurementStatistics
 * repeats only the time span, frequency and deletion part, over the full stored range. Failures
 * inside the query blocks are reported through UiMessage instead of being thrown.
 */
using DbControl.LangResource;
using DbControl.Model;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace DbControl.ViewModel
{
    [SuppressMessage("ReSharper", "JoinNullCheckWithUsage"), SuppressMessage("ReSharper", "UseNullPropagation")]
    public class DbStatisticsViewModel : WorkspaceViewModel, IDataErrorInfo
    {
        #region fields

        /// <summary>
        /// The model object behind this view model; it supplies the connection string builder,
        /// names and the Properties object that the Database Properties region reads and writes
        /// directly.
        /// </summary>
        private DbObject _parent;

        /// <summary>
        /// Connection, command and adapter are created anew at the start of each Extract call and
        /// reused for every query of that call by swapping CommandText.
        /// </summary>
        private SqlConnection sqlCon;
        private SqlCommand sqlCmd;
        private SqlDataAdapter sqlAdapter;

        /// <summary>
        /// Set after a failed drive query; while it is true, GetFreeSpaceFromServer skips the drive
        /// query and returns zeros.
        /// </summary>
        private bool wmiAccessFailed;
        private bool _isSelected;

        private int units;
        private double? meanFrequency;
        private double? stdFrequency;
        private DateTime? lastEntry;
        private DateTime? lastDeletion;
        private DateTime measureFrom;
        private DateTime measureTil;

        /// <summary>
        /// Both start at construction time and keep that value when MainData has no rows, because
        /// MIN and MAX then return NULL and nothing is copied.
        /// </summary>
        private DateTime firstMeasurement = DateTime.Now;
        private DateTime lastMeasurement = DateTime.Now;

        private double freeSpaceGB;

        private int mainProtAverage = 0;
        private double mainProtSize;
        private double dailyIncrease;

        #endregion

        #region Properties

        public DbObject Parent
        {
            get { return _parent; }
            set
            {
                if (value == _parent)
                    return;

                _parent = value;
                OnPropertyChanged("Parent");

            }
        }

        public bool WmiAccessFailed
        {
            get { return wmiAccessFailed; }
            set
            {
                if (value == wmiAccessFailed)
                    return;

                wmiAccessFailed = value;
                OnPropertyChanged("WmiAccessFailed");
            }
        }

        #endregion

        /// <summary>
        /// Leaves Parent null; the Database Properties and both Extract methods read Parent, so it
        /// must be assigned before they are used.
        /// </summary>
        public DbStatisticsViewModel()
        {
        }

        public DbStatisticsViewModel(DbObject dbObject)
        {
            if (dbObject == null)
                throw new ArgumentNullException("dbObject");

            Parent = dbObject;
        }

        #region Database Properties

        /// <summary>
        /// These pass through to Parent or Parent.Properties, so the values live in the model
        /// object; each setter skips the change notice when the value is unchanged.
        /// </summary>
        public string DataSource
        {
            get { return Parent.DataSource; }
            set
            {
                if (value == Parent.DataSource)
                    return;

                Parent.DataSource = value;
                OnPropertyChanged("DataSource");
            }
        }

        public string DbName
        {
            get { return Parent.Properties.DbName; }
            set
            {
                if (value == Parent.Properties.DbName)
                    return;

                Parent.Properties.DbName = value;
                OnPropertyChanged("DbName");
            }
        }

        public string Line
        {
            get { return Parent.Line; }
            set
            {
                if (value == Parent.Line)
                    return;

                Parent.Line = value;
                OnPropertyChanged("Line");
            }
        }

        public string DbPath
        {
            get { return Parent.Properties.DbPath; }
            set
            {
                if (value == Parent.Properties.DbPath)
                    return;

                Parent.Properties.DbPath = value;
                OnPropertyChanged("DbPath");
            }
        }

        /// <summary>
        /// Data file size in GB as computed by ExtractStatistics, where a page count divided by
        /// 131072 gives GB.
        /// </summary>
        public double DbSize
        {
            get { return Parent.Properties.DbSize; }
            set
            {
                if (value == Parent.Properties.DbSize)
                    return;

                Parent.Properties.DbSize = value;
                OnPropertyChanged("DbSize");
            }
        }

        /// <summary>
        /// Holds a used fraction rather than a free amount: ExtractStatistics stores used/cap for
        /// capped editions, or (drive size - free)/drive size otherwise.
        /// </summary>
        public double FreeSpace
        {
            get { return Parent.Properties.FreeSpace; }
            set
            {
                if (value == Parent.Properties.FreeSpace)
                    return;

                Parent.Properties.FreeSpace = value;
                OnPropertyChanged("FreeSpace");
            }
        }

        /// <summary>
        /// Set from the unallocated space that sp_spaceused reports in MB, divided by 1000.
        /// </summary>
        public double UnallocatedSpace
        {
            get { return Parent.Properties.UnallocatedSpace; }
            set
            {
                if (value == Parent.Properties.UnallocatedSpace)
                    return;

                Parent.Properties.UnallocatedSpace = value;
                OnPropertyChanged("UnallocatedSpace");
            }
        }

        public double LogSize
        {
            get { return Parent.Properties.LogSize; }
            set
            {
                if (value == Parent.Properties.LogSize)
                    return;

                Parent.Properties.LogSize = value;
                OnPropertyChanged("LogSize");
            }
        }

        public DateTime? Backup
        {
            get { return Parent.Properties.Backup; }
            set
            {
                if (value == Parent.Properties.Backup)
                    return;

                Parent.Properties.Backup = value;
                OnPropertyChanged("Backup");
            }
        }

        #endregion

        #region Database Statistics
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected)
                    return;

                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Number of MainData rows, filled from the frequency query.
        /// </summary>
        public int Units
        {
            get { return units; }
            set
            {
                if (value == units)
                    return;

                units = value;
                OnPropertyChanged("Units");
            }
        }

        /// <summary>
        /// Mean MainData entries per calendar day within MeasureFrom..MeasureTil, counting only
        /// days that have at least one row; null until a query returns a value.
        /// </summary>
        public double? MeanFrequency
        {
            get { return meanFrequency; }
            set
            {
                if (value == meanFrequency)
                    return;

                meanFrequency = value;
                OnPropertyChanged("MeanFrequency");
            }
        }

        /// <summary>
        /// Standard deviation of those daily counts; STDEV returns NULL for a single day, which
        /// leaves this value unchanged.
        /// </summary>
        public double? StdFrequency
        {
            get { return stdFrequency; }
            set
            {
                if (value == stdFrequency)
                    return;

                stdFrequency = value;
                OnPropertyChanged("StdFrequency");
            }
        }

        public DateTime? LastEntry
        {
            get { return lastEntry; }
            set
            {
                if (value == lastEntry)
                    return;

                lastEntry = value;
                OnPropertyChanged("LastEntry");
            }
        }

        public DateTime? LastDeletion
        {
            get { return lastDeletion; }
            set
            {
                if (value == lastDeletion)
                    return;

                lastDeletion = value;
                OnPropertyChanged("LastDeletion");
            }
        }

        /// <summary>
        /// Inclusive range for the frequency query, compared by date only;
        /// ExtractMeasurementStatistics and ExtractStatistics(false) reset it to the full MainData
        /// span.
        /// </summary>
        public DateTime MeasureFrom
        {
            get { return measureFrom; }
            set
            {
                if (value == measureFrom)
                    return;

                measureFrom = value;
                OnPropertyChanged("MeasureFrom");
            }
        }

        public DateTime MeasureTil
        {
            get { return measureTil; }
            set
            {
                if (value == measureTil)
                    return;

                measureTil = value;
                OnPropertyChanged("MeasureTil");
            }
        }

        public DateTime FirstMeasurement
        {
            get { return firstMeasurement; }
            set
            {
                if (value == firstMeasurement)
                    return;

                firstMeasurement = value;
                OnPropertyChanged("FirstMeasurement");
            }
        }

        public DateTime LastMeasurement
        {
            get { return lastMeasurement; }
            set
            {
                if (value == lastMeasurement)
                    return;

                lastMeasurement = value;
                OnPropertyChanged("LastMeasurement");
            }
        }

        /// <summary>
        /// Remaining GB: cap minus used space for capped editions, or free drive space in GiB
        /// otherwise.
        /// </summary>
        public double FreeSpaceGB
        {
            get { return freeSpaceGB; }
            set
            {
                if (value == freeSpaceGB)
                    return;

                freeSpaceGB = value;
                OnPropertyChanged("FreeSpaceGB");
            }
        }

        /// <summary>
        /// Average number of ProtocolData rows per MainData entry among the 1000 newest entries.
        /// </summary>
        public int MainProtAverage
        {
            get { return mainProtAverage; }
            set
            {
                if (value == mainProtAverage)
                    return;

                mainProtAverage = value;
                OnPropertyChanged("MainProtAverage");
            }
        }

        /// <summary>
        /// Approximate storage per MainData entry: reserved KB per ProtocolData row, times
        /// MainProtAverage, divided by 1000.
        /// </summary>
        public double MainProtSize
        {
            get { return mainProtSize; }
            set
            {
                if (value == mainProtSize)
                    return;

                mainProtSize = value;
                OnPropertyChanged("MainProtSize");
            }
        }

        /// <summary>
        /// MainProtSize times MeanFrequency, that is, the expected storage growth per day in the
        /// same unit as MainProtSize.
        /// </summary>
        public double DailyIncrease
        {
            get { return dailyIncrease; }
            set
            {
                if (value == dailyIncrease)
                    return;

                dailyIncrease = value;
                OnPropertyChanged("DailyIncrease");
            }
        }
        #endregion

        /// <summary>
        /// Recomputes only the time span, daily frequency, unit count and last deletion over the
        /// full MainData span. It reports success or failure by calling UiMessage directly on the
        /// calling thread.
        /// </summary>
        public void ExtractMeasurementStatistics()
        {
            sqlCon = new SqlConnection(Parent.SqlConStringBuilder.ConnectionString);
            sqlAdapter = new SqlDataAdapter();
            sqlCmd = new SqlCommand { Connection = sqlCon };

            string statsCommand = "";
            // SQL Server 2005 has no date type, so days are grouped by a yyyymmdd string
            // instead.
            if (SqlDbObjectsAccess.SqlServerVersion(Parent.SqlConStringBuilder) == 2005)
            {
                // Because these day keys are strings, the range test compares text; the year
                // comes first, so the order matches the calendar across years.
                statsCommand = @"SELECT (SELECT AVG(daycount) FROM (SELECT Count(Time) as daycount, CONVERT(VARCHAR(10), MainData.Time, 112) as date FROM MainData GROUP BY CONVERT(VARCHAR(10), MainData.Time, 112)) as daycount WHERE daycount.date >= CONVERT(VARCHAR(10), @MeasureFrom, 112) AND daycount.date <= CONVERT(VARCHAR(10), @MeasureTil, 112)) as meanFrequency,
                                (SELECT STDEV(daycount) FROM (SELECT Count(Time) as daycount, CONVERT(VARCHAR(10), MainData.Time, 112) as date FROM MainData GROUP BY CONVERT(VARCHAR(10), MainData.Time, 112)) as daycount WHERE daycount.date >= CONVERT(VARCHAR(10), @MeasureFrom, 112) AND daycount.date <= CONVERT(VARCHAR(10), @MeasureTil, 112)) as stdFrequency,
                                (SELECT MAX([Time]) AS LastEntry FROM [dbo].[MainData]) as LastEntry, 
                                (SELECT Count([PkIdent]) AS nUnits FROM [dbo].[MainData]) as nUnits";
            }
            else
            {
                // Later versions cast to date, so days compare as real dates; both variants return
                // one row with the same four columns.
                statsCommand = @"SELECT (SELECT AVG(daycount) FROM (SELECT Count(Time) as daycount, CONVERT(date, MainData.Time) as date FROM MainData GROUP BY CONVERT(date, MainData.Time)) as daycount WHERE daycount.date >= Convert(date, @MeasureFrom) AND daycount.date <= Convert(date, @MeasureTil)) as meanFrequency,
                                                (SELECT STDEV(daycount) FROM (SELECT Count(Time) as daycount, CONVERT(date, MainData.Time) as date FROM MainData GROUP BY CONVERT(date, MainData.Time)) as daycount WHERE daycount.date >= Convert(date, @MeasureFrom) AND daycount.date <= Convert(date, @MeasureTil)) as stdFrequency,
                                                (SELECT MAX([Time]) AS LastEntry FROM [dbo].[MainData]) as LastEntry, 
                                                (SELECT Count([PkIdent]) AS nUnits FROM [dbo].[MainData]) as nUnits";
            }
            // When DeleteLog does not exist, no result set comes back, the table stays empty and
            // LastDeletion is unchanged; otherwise it returns the latest Day only where that day
            // has a nonzero DeletedProtocol.
            string delLogCommand = @"IF EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id(N'[dbo].[DeleteLog]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1) SELECT [Day] as LastDeletion FROM [DeleteLog] WHERE Day = (SELECT Max(Day) FROM [DeleteLog]) AND DeletedProtocol <> 0";

            sqlCmd.CommandText = statsCommand;


            DataTable statsData = new DataTable();
            DataTable delLogData = new DataTable();

            //get extreme values from the MainData table
            SqlCommand sqlCmdFirstMeas = new SqlCommand("SELECT MIN(Time) FROM MainData", sqlCon);
            SqlCommand sqlCmdLastMeas = new SqlCommand("SELECT MAX(Time) FROM MainData", sqlCon);

            try
            {
                sqlCon.Open();

                //get extreme
                if (sqlCmdFirstMeas.ExecuteScalar() != DBNull.Value)
                    FirstMeasurement = (DateTime)sqlCmdFirstMeas.ExecuteScalar();
                // Each scalar runs twice, once to test for NULL and once to read the value; on an
                // empty table both return NULL and the construction-time defaults stay.
                if (sqlCmdLastMeas.ExecuteScalar() != DBNull.Value)
                    LastMeasurement = (DateTime)sqlCmdLastMeas.ExecuteScalar();

                 // The full stored span always becomes the range here, replacing any range set
                 // earlier.
                 MeasureFrom = FirstMeasurement;
                 MeasureTil = LastMeasurement;

                //set parameters pass to command
                sqlCmd.Parameters.AddWithValue("@MeasureFrom", MeasureFrom);
                sqlCmd.Parameters.AddWithValue("@MeasureTil", MeasureTil);
                sqlAdapter.SelectCommand = sqlCmd;

                // With a one-row table, MIN equals MAX, so the frequency query is skipped and
                // MeanFrequency, StdFrequency, LastEntry and Units keep their previous values.
                if (MeasureFrom != MeasureTil)
                    sqlAdapter.Fill(statsData);

                //get the last deletion-event/log-day
                sqlCmd.CommandText = delLogCommand;
                // The same adapter and command are reused; the range parameters stay attached, but
                // the deletion query does not reference them.
                sqlAdapter.Fill(delLogData);

                sqlCon.Close();

                //Fill DataTable
                if (statsData.Rows.Count != 0)
                {
                    // Only non-NULL columns overwrite properties, so a NULL result keeps the
                    // previous value instead of clearing it.
                    if (statsData.Rows[0]["meanFrequency"] != DBNull.Value)
                        MeanFrequency = Convert.ToDouble(statsData.Rows[0]["meanFrequency"]);
                    if (statsData.Rows[0]["stdFrequency"] != DBNull.Value)
                        StdFrequency = Convert.ToDouble(statsData.Rows[0]["stdFrequency"]);
                    if (statsData.Rows[0]["LastEntry"] != DBNull.Value)
                        LastEntry = Convert.ToDateTime(statsData.Rows[0]["LastEntry"]);
                    if (statsData.Rows[0]["nUnits"] != DBNull.Value)
                        Units = Convert.ToInt32(statsData.Rows[0]["nUnits"]);
                }

                if (delLogData.Rows.Count != 0)
                {
                    if (delLogData.Rows[0]["LastDeletion"] != DBNull.Value)
                        LastDeletion = Convert.ToDateTime(delLogData.Rows[0]["LastDeletion"]);
                }

                UiMessage.Display(Parent.DataSource + "\\" + Parent.InitialCatalog + ": " + LangResource.LangResource.DbMsgLoadSuccess, "", UiMessage.eType.Info);
            }
            catch (Exception ex)
            {
                var msg = Parent.DataSource + "\\" + Parent.InitialCatalog + ": " + LangResource.LangResource.DbMsgLoadFail + LangResource.LangResource.AppMsgDetails;
                UiMessage.Display(msg, Parent.DataSource + "\\" + Parent.InitialCatalog + ": " + ex.Message, UiMessage.eType.Error);
            }
            finally
            {
                // Closes the connection when an exception left it open; the normal path has
                // already closed it above.
                if (sqlCon.State == ConnectionState.Open)
                    sqlCon.Close();
            }
        }

        /// <summary>
        /// Full refresh of all statistics. With update false, the measurement range is reset to the
        /// full MainData span; with update true, the caller's MeasureFrom and MeasureTil are kept
        /// for the frequency query. Error messages are posted to the application dispatcher, so
        /// they display on the UI thread whichever thread runs this.
        /// </summary>
        public void ExtractStatistics(bool update)
        {
            sqlCon = new SqlConnection(Parent.SqlConStringBuilder.ConnectionString);
            sqlAdapter = new SqlDataAdapter();
            sqlCmd = new SqlCommand { Connection = sqlCon };
            // Type 0 marks data (ROWS) files; the count chooses between the multi-file and
            // single-file size queries below.
            sqlCmd.CommandText = "SELECT Count(type) FROM sys.database_files WHERE type = 0";

            // The default of 1 is never used after a failed count, because the catch returns
            // early.
            var numDataFiles = 1;
            try
            {
                sqlCon.Open();
                numDataFiles = Convert.ToInt32(sqlCmd.ExecuteScalar());
                sqlCon.Close();
            }
            catch (Exception ex)
            {
                var msg = Parent.DataSource + "\\" + Parent.InitialCatalog + ": " + LangResource.LangResource.DbMsgFilesError + LangResource.LangResource.AppMsgDetails;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => UiMessage.Display(
                   msg, Parent.DataSource + "\\" + Parent.InitialCatalog + ": " + ex.Message, UiMessage.eType.Error)));
                // Without a file count no query shape can be chosen, so the method stops here and
                // all properties keep their previous values.
                return;
            }
            finally
            {
                if (sqlCon.State == ConnectionState.Open)
                    sqlCon.Close();
            }


            string statsCommand = "";
            // Sizes are 8 KB pages divided by 131072, which gives GB, for example 262144 pages
            // give 2.0; the trailing dot forces decimal division. In this variant DataSize sums
            // every data file, used space adds files 1 and 3, and FilePath comes from file 1.
            if (numDataFiles > 1)
            {
                // No coalsece is required if more than 1 file (only file "1" has the currently recorded space. All else have been computed as 0) 
                statsCommand = @"SELECT (SELECT sum(DataSize) from  (SELECT size / 131072. as DataSize FROM sys.database_files WHERE type = 0) As DataSize) As DataSize,
                                  (FILEPROPERTY((SELECT name FROM sys.database_files WHERE file_id = 1), 'SpaceUsed') / 131072.) +
								  (FILEPROPERTY((SELECT name FROM sys.database_files WHERE file_id = 3), 'SpaceUsed') / 131072.) as DataSpaceUsed, 
                                  (SELECT size / 131072. as LogSize FROM sys.database_files WHERE type_desc = 'LOG') as LogSize,
                                   CASE 
                                   WHEN (PATINDEX ('%Express%', CAST(SERVERPROPERTY ('edition') as varchar)) = 1) AND (CAST(PARSENAME(CAST(SERVERPROPERTY('ProductVersion') as varchar), 4) + '.' + PARSENAME(CAST(SERVERPROPERTY('ProductVersion') as varchar), 3) as decimal(4,2)) >= 10.5) THEN 10.0
                                   WHEN (PATINDEX ('%Express%', CAST(SERVERPROPERTY ('edition') as varchar)) = 1) AND (CAST(PARSENAME(CAST(SERVERPROPERTY('ProductVersion') as varchar), 4) + '.' + PARSENAME(CAST(SERVERPROPERTY('ProductVersion') as varchar), 3) as decimal(4,2)) < 10.5) THEN 4.0 
                                   ELSE 0.
                                   END As MaxSize,
                                   (SELECT physical_name FROM sys.database_files WHERE file_id = 1) as FilePath,
                                   (SELECT max(bus.backup_finish_date) FROM sys.databases db 
                                   LEFT JOIN msdb.dbo.backupset bus ON bus.database_name = db.name WHERE db.name = @DbName) AS LastBackupTime ";
            }

            // In this variant the single data file is selected by type_desc ROWS for size, used
            // space and path.
            if (numDataFiles == 1)
            {

                // PATINDEX returns 1 only when the edition text begins with Express. The version
                // is major.minor taken from ProductVersion, so 10.50.1600.1 gives 10.50 and
                // MaxSize 10, while 9.00.5000.00 gives 9.00 and MaxSize 4; non-Express servers get
                // 0, which later sends free space to the drive query. LastBackupTime is the newest
                // msdb backup finish time for the database named @DbName, or NULL when none is
                // recorded.
                statsCommand = @"SELECT (SELECT size / 131072. as DataSize FROM sys.database_files WHERE type_desc = 'ROWS') as DataSize,
                                  (FILEPROPERTY((SELECT name FROM sys.database_files WHERE type_desc = 'ROWS'), 'SpaceUsed') / 131072.) as DataSpaceUsed, 
                                  (SELECT size / 131072. as LogSize FROM sys.database_files WHERE type_desc = 'LOG') as LogSize,
                                   CASE 
                                   WHEN (PATINDEX ('%Express%', CAST(SERVERPROPERTY ('edition') as varchar)) = 1) AND (CAST(PARSENAME(CAST(SERVERPROPERTY('ProductVersion') as varchar), 4) + '.' + PARSENAME(CAST(SERVERPROPERTY('ProductVersion') as varchar), 3) as decimal(4,2)) >= 10.5) THEN 10.0
                                   WHEN (PATINDEX ('%Express%', CAST(SERVERPROPERTY ('edition') as varchar)) = 1) AND (CAST(PARSENAME(CAST(SERVERPROPERTY('ProductVersion') as varchar), 4) + '.' + PARSENAME(CAST(SERVERPROPERTY('ProductVersion') as varchar), 3) as decimal(4,2)) < 10.5) THEN 4.0 
                                   ELSE 0.
                                   END As MaxSize,
                                   (SELECT physical_name FROM sys.database_files WHERE type_desc = 'ROWS') as FilePath,
                                   (SELECT max(bus.backup_finish_date) FROM sys.databases db 
                                   LEFT JOIN msdb.dbo.backupset bus ON bus.database_name = db.name WHERE db.name = @DbName) AS LastBackupTime";
            }


            // Same frequency query as in ExtractMeasurementStatistics; the 2005 variant groups
            // days by yyyymmdd text.
            string statsCommand2 = "";
            if (SqlDbObjectsAccess.SqlServerVersion(Parent.SqlConStringBuilder) == 2005)
            {
                statsCommand2 = @"SELECT (SELECT AVG(daycount) FROM (SELECT Count(Time) as daycount, CONVERT(VARCHAR(10), MainData.Time, 112) as date FROM MainData GROUP BY CONVERT(VARCHAR(10), MainData.Time, 112)) as daycount WHERE daycount.date >= CONVERT(VARCHAR(10), @MeasureFrom, 112) AND daycount.date <= CONVERT(VARCHAR(10), @MeasureTil, 112)) as meanFrequency,
                                (SELECT STDEV(daycount) FROM (SELECT Count(Time) as daycount, CONVERT(VARCHAR(10), MainData.Time, 112) as date FROM MainData GROUP BY CONVERT(VARCHAR(10), MainData.Time, 112)) as daycount WHERE daycount.date >= CONVERT(VARCHAR(10), @MeasureFrom, 112) AND daycount.date <= CONVERT(VARCHAR(10), @MeasureTil, 112)) as stdFrequency,
                                (SELECT MAX([Time]) AS LastEntry FROM [dbo].[MainData]) as LastEntry, 
                                (SELECT Count([PkIdent]) AS nUnits FROM [dbo].[MainData]) as nUnits";
            }
            else
            {
                statsCommand2 = @"SELECT (SELECT AVG(daycount) FROM (SELECT Count(Time) as daycount, CONVERT(date, MainData.Time) as date FROM MainData GROUP BY CONVERT(date, MainData.Time)) as daycount WHERE daycount.date >= Convert(date, @MeasureFrom) AND daycount.date <= Convert(date, @MeasureTil)) as meanFrequency,
                                                (SELECT STDEV(daycount) FROM (SELECT Count(Time) as daycount, CONVERT(date, MainData.Time) as date FROM MainData GROUP BY CONVERT(date, MainData.Time)) as daycount WHERE daycount.date >= Convert(date, @MeasureFrom) AND daycount.date <= Convert(date, @MeasureTil)) as stdFrequency,
                                                (SELECT MAX([Time]) AS LastEntry FROM [dbo].[MainData]) as LastEntry, 
                                                (SELECT Count([PkIdent]) AS nUnits FROM [dbo].[MainData]) as nUnits";
            }
            string statsCommand3 = @"IF EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id(N'[dbo].[DeleteLog]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1) SELECT [Day] as LastDeletion FROM [DeleteLog] WHERE Day = (SELECT Max(Day) FROM [DeleteLog]) AND DeletedProtocol <> 0";
            // On a table, sp_spaceused returns one row whose reserved column is text ending in KB.
            string statsCommand4 = @"EXEC sp_spaceused N'ProtocolData'";
            // Counts ProtocolData rows per FkIdent among the 1000 newest MainData keys and
            // averages the counts; keys without protocol rows form no group and so do not lower
            // the average.
            string statsCommand5 = @"SELECT AVG(test.ProtCount) FROM (SELECT Count(FkIdent) As ProtCount FROM ProtocolData WHERE FkIdent IN (SELECT TOP 1000 PkIdent FROM MainData ORDER BY Time DESC) GROUP BY FkIdent) as test";
            // Without arguments, sp_spaceused returns database-level sizes; Fill into a single
            // DataTable keeps only the first result set, which holds unallocated space as text
            // ending in MB.
            string statsCommand6 = @"EXEC sp_spaceused";
            sqlCmd.CommandText = statsCommand;
            // @DbName is used only by the backup lookup in the size query.
            sqlCmd.Parameters.AddWithValue("@DbName", Parent.Name);


            DataTable dataDbData = new DataTable();
            DataTable recordedDbData = new DataTable();
            DataTable lastDeletion = new DataTable();
            DataTable protSizeData = new DataTable();
            DataTable unallocSizeData = new DataTable();

            //get extreme values from the MainData table
            SqlCommand sqlCmdFirstMeas = new SqlCommand("SELECT MIN(Time) FROM MainData", sqlCon);
            SqlCommand sqlCmdLastMeas = new SqlCommand("SELECT MAX(Time) FROM MainData", sqlCon);

            SqlCommand sqlCmdMainProtAv = new SqlCommand(statsCommand5, sqlCon);

            // The adapter is bound to sqlCmd once, so each later CommandText change takes effect
            // on the next Fill.
            sqlAdapter.SelectCommand = sqlCmd;

            try
            {
                // One connection serves every query in this block; any failure jumps to the catch
                // and leaves the DataTables filled only up to that point.
                sqlCon.Open();

                //get extreme values for duration of measurement
                if (sqlCmdFirstMeas.ExecuteScalar() != DBNull.Value)
                    FirstMeasurement = (DateTime)sqlCmdFirstMeas.ExecuteScalar();
                if (sqlCmdLastMeas.ExecuteScalar() != DBNull.Value)
                    LastMeasurement = (DateTime)sqlCmdLastMeas.ExecuteScalar();

                //if time span has not been determined by the user, it will be chosen by the program
                if (!update)
                {
                    MeasureFrom = FirstMeasurement;
                    MeasureTil = LastMeasurement;
                }

                // The size query runs first, while @DbName is still the only parameter.
                sqlAdapter.Fill(dataDbData);

                sqlCmd.CommandText = statsCommand2;
                // Starts the parameter list afresh, so the frequency query carries exactly
                // @MeasureFrom and @MeasureTil.
                sqlCmd.Parameters.Clear();
                sqlCmd.Parameters.AddWithValue("@MeasureFrom", MeasureFrom);
                sqlCmd.Parameters.AddWithValue("@MeasureTil", MeasureTil);

                if (MeasureFrom != MeasureTil)
                    sqlAdapter.Fill(recordedDbData);

                //get the last deletion-event/log-day
                sqlCmd.CommandText = statsCommand3;
                sqlAdapter.Fill(lastDeletion);

                sqlCmd.CommandText = statsCommand4;
                sqlAdapter.Fill(protSizeData);

                // The KB suffix is cut off and the rest is parsed with invariant culture, so
                // '500000 KB' becomes 500000. Without KB, IndexOf returns -1, Remove throws and
                // this block ends in the catch.
                var rows = Convert.ToDouble(protSizeData.Rows[0]["rows"]);
                var reserved = protSizeData.Rows[0]["reserved"].ToString();
                var reserved2 = Convert.ToDouble(reserved.Remove(reserved.IndexOf("KB")),
                    System.Globalization.CultureInfo.InvariantCulture);

                sqlCmd.CommandText = statsCommand6;
                sqlAdapter.Fill(unallocSizeData);
                // The same parsing applies with an MB suffix: '2500.00 MB' becomes 2500 and
                // UnallocatedSpace becomes 2.5.
                var unalloc = unallocSizeData.Rows[0]["unallocated space"].ToString();
                var unalloc2 = Convert.ToDouble(unalloc.Remove(unalloc.IndexOf("MB")),
                    System.Globalization.CultureInfo.InvariantCulture);
                UnallocatedSpace = unalloc2/ 1000;


                // AVG over an int count returns an int, which the cast depends on; NULL, meaning
                // none of those entries has protocol rows, leaves MainProtAverage unchanged.
                if (sqlCmdMainProtAv.ExecuteScalar() != DBNull.Value)
                    MainProtAverage = (int)sqlCmdMainProtAv.ExecuteScalar();


                // Skipped when ProtocolData is empty, so no division by zero occurs. Example:
                // 500000 KB over 100000 rows is 5 KB per row; times an average of 200 that is
                // 1000, and divided by 1000 it gives 1.0.
                if (!(rows == 0))
                    MainProtSize = reserved2/rows*MainProtAverage/1000;

                sqlCon.Close();
            }
            catch (Exception ex)
            {
                var msg = Parent.DataSource + "\\" + Parent.InitialCatalog + ": " + LangResource.LangResource.DbMsgStatsNoSuccess + LangResource.LangResource.AppMsgDetails;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => UiMessage.Display(
                    msg, Parent.DataSource + "\\" + Parent.InitialCatalog + ": " + ex.Message, UiMessage.eType.Error)));
            }
            finally
            {
                if (sqlCon.State == ConnectionState.Open)
                    sqlCon.Close();
            }


            // Runs even when the query block failed, so properties are updated from whichever
            // tables were filled before the error; a failure here gets its own message.
            try
            {
                //Fill DataTable
                DbName = Parent.Name;

                if (recordedDbData.Rows.Count != 0)
                {
                    if (recordedDbData.Rows[0]["meanFrequency"] != DBNull.Value)
                        MeanFrequency = Convert.ToDouble(recordedDbData.Rows[0]["meanFrequency"]);
                    if (recordedDbData.Rows[0]["stdFrequency"] != DBNull.Value)
                        StdFrequency = Convert.ToDouble(recordedDbData.Rows[0]["stdFrequency"]);
                    if (recordedDbData.Rows[0]["LastEntry"] != DBNull.Value)
                        LastEntry = Convert.ToDateTime(recordedDbData.Rows[0]["LastEntry"]);
                    if (recordedDbData.Rows[0]["nUnits"] != DBNull.Value)
                        Units = Convert.ToInt32(recordedDbData.Rows[0]["nUnits"]);

                    // Example: MainProtSize 1.0 and MeanFrequency 50 entries per day give
                    // DailyIncrease 50.
                    if (MeanFrequency.HasValue)
                        DailyIncrease = MainProtSize * (double)MeanFrequency;
                }

                if (lastDeletion.Rows.Count != 0)
                {
                    if (lastDeletion.Rows[0]["LastDeletion"] != DBNull.Value)
                        LastDeletion = Convert.ToDateTime(lastDeletion.Rows[0]["LastDeletion"]);
                }

                if (dataDbData.Rows.Count != 0)
                {
                    // Unlike the other columns, a NULL path or size resets the value to empty or 0
                    // instead of keeping the old one. DbPath must be set before the free-space
                    // branch below, which reads it.
                    if (dataDbData.Rows[0]["FilePath"] != DBNull.Value)
                        DbPath = Convert.ToString(dataDbData.Rows[0]["FilePath"]);
                    else DbPath = "";
                    if (dataDbData.Rows[0]["DataSize"] != DBNull.Value)
                        DbSize = Convert.ToDouble(dataDbData.Rows[0]["DataSize"]);
                    else DbSize = 0;
                    if (dataDbData.Rows[0]["LogSize"] != DBNull.Value)
                        LogSize = Convert.ToDouble(dataDbData.Rows[0]["LogSize"]);
                    else LogSize = 0;


                    var maxSize = 0.0;
                    var actualSize = 0.0;
                    if (dataDbData.Rows[0]["DataSpaceUsed"] != DBNull.Value)
                        actualSize = Convert.ToDouble(dataDbData.Rows[0]["DataSpaceUsed"]);
                    if (dataDbData.Rows[0]["MaxSize"] != DBNull.Value)
                        maxSize = Convert.ToDouble(dataDbData.Rows[0]["MaxSize"]);
                    // MaxSize 0 means no edition cap, so free space comes from the disk that holds
                    // DbPath. With a cap, 3 GB used of 10 gives FreeSpace 0.3 and FreeSpaceGB 7.
                    if (maxSize == 0)
                    {
                        var freespacedb = GetFreeSpaceFromServer();
                        FreeSpace = freespacedb[0];
                        FreeSpaceGB = freespacedb[1];
                    }
                    else
                    {
                        FreeSpace = actualSize / maxSize;
                        FreeSpaceGB = maxSize - actualSize;
                    }
                    // NULL, meaning no recorded backup, leaves Backup unchanged.
                    if (dataDbData.Rows[0]["LastBackupTime"] != DBNull.Value)
                        Backup = Convert.ToDateTime(dataDbData.Rows[0]["LastBackupTime"]);


                }
            }
            catch (Exception ex)
            {
                var msg = Parent.DataSource + "\\" + Parent.InitialCatalog + ": " + LangResource.LangResource.DbMsgStatsError + LangResource.LangResource.AppMsgDetails;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => UiMessage.Display(
                    msg, Parent.DataSource + "\\" + Parent.InitialCatalog + ": " + ex.Message, UiMessage.eType.Error)));
            }
        }

        /// <summary>
        /// Returns {used fraction, free GiB} for the server drive that holds the data file. The
        /// result stays {0, 0} when DbPath is empty, when a previous drive query failed, or when
        /// the reported drive size is 0.
        /// </summary>
        private double[] GetFreeSpaceFromServer()
        {
            double[] freeSpaceData = new double[2];

            if (!string.IsNullOrEmpty(DbPath))
            {
                // The drive letter is DbPath's first character and the server is DataSource before
                // any backslash, so D:\Data\x.mdf on SRV\SQLEXPRESS queries drive D on SRV.
                var driveLetter = DbPath.Substring(0, 1);
                var serverName = Parent.DataSource;

                if (Parent.DataSource.Contains("\\"))
                    serverName = Parent.DataSource.Split('\\')[0];

                var drivedata = new FIDisk();
                if (!WmiAccessFailed)
                {
                    try
                    {
                        drivedata = Utility.LoadServerDriveInfo(serverName, driveLetter);
                        WmiAccessFailed = false;
                        if (drivedata.Size != 0)
                        {
                            // Bytes divided by 2^30 give GiB; a 500 GiB drive with 100 GiB free
                            // gives 0.8 and 100.
                            var free = Convert.ToDouble(drivedata.FreeSpace) / 1073741824.0;
                            var size = Convert.ToDouble(drivedata.Size) / 1073741824.0;

                            freeSpaceData[0] = (size - free) / size;
                            freeSpaceData[1] = free;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Once set, later calls skip the drive query until WmiAccessFailed is set
                        // back to false.
                        WmiAccessFailed = true;
                        var msg = LangResource.LangResource.DbMsgDriveError + " (" + driveLetter + "/" + serverName + ")";
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => UiMessage.Display(
                            msg, msg + ex.Message, UiMessage.eType.Error)));
                    }
                }

            }
            return freeSpaceData;
        }

        #region IDataErrorInfo members
        string IDataErrorInfo.Error
        {
            // Delegates object-level validation to the model's Properties.
            get { return (Parent.Properties as IDataErrorInfo).Error; }
        }

        /// <summary>
        /// Validation comes from Parent's Properties; the requery call makes WPF check command CanExecute again
        /// whenever a property is validated.
        /// </summary>
        string IDataErrorInfo.this[string propertyName]
        {
            get
            {
                string result = null;

                result = (Parent.Properties as IDataErrorInfo)[propertyName];

                CommandManager.InvalidateRequerySuggested();

                return result;
            }
        }
        #endregion
    }
}
