using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DbControl.LangResource;
using DbControl.Model;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace DbControl.ViewModel
{
    /// <summary>
    /// Shows one stacked bar row per drive of every server in ServerList, loads drive data on a
    /// BackgroundWorker and rebuilds the bars when loading completes.
    /// </summary>
    public class AllServerStatisticsViewModel : WorkspaceViewModel
    {
        BackgroundWorker bgw = new BackgroundWorker();
        private List<ServerViewModel> serverList;
        private bool startEnabled = true;
        private bool cancelEnabled = false;
        private int bgw_loopIndex = 0;
        private string bgw_Operation;
        private RelayCommand _updateCommand;
        private PlotModel plot;
        private double minX;
        private double maxX;
        private RelayCommand _resetAxesCommand;
        private RelayCommand _scaleXAxisCommand;

        #region Properties

        public List<ServerViewModel> ServerList
        {
            get { return serverList; }
            set { serverList = value; OnPropertyChanged("ServerList"); }
        }

        public Boolean StartEnabled
        {
            get
            {
                return startEnabled;
            }

            set
            {
                if (value != startEnabled)
                {
                    startEnabled = value;
                    OnPropertyChanged("StartEnabled");
                }
            }
        }

        public Boolean CancelEnabled
        {
            get
            {
                return cancelEnabled;
            }

            set
            {
                if (value != cancelEnabled)
                {
                    cancelEnabled = value;
                    OnPropertyChanged("CancelEnabled");
                }
            }
        }

        public PlotModel Plot
        {
            get { return plot; }
            set { plot = value; OnPropertyChanged("Plot"); }
        }

        public override string DisplayName
        {
            get
            {
                return base.DisplayName;
            }

            protected set
            {
                base.DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        #endregion

        #region Constructor

        // Make sure you supply a valid, non-null ServerVMList parameter when calling this constructor
        public AllServerStatisticsViewModel(List<ServerViewModel> ServerVMList)
        {
            // ServerList is read on the background thread and while building the plot, so a null
            // list is rejected here.
            if (ServerVMList == null)
                throw new ArgumentNullException("ServerVMList");

            this.ServerList = ServerVMList;

            Plot = new PlotModel();
            DisplayName = LangResource.LangResource.AllSStatsTitle;

            this.bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
            this.bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
            this.bgw.WorkerSupportsCancellation = true;
            // The axes are created only here, once, so UpdateLanguage and UpdatePlotModel can rely
            // on them existing.
            PlotColumnModel();
        }

        #endregion

        #region BackgroundWorker

        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // bgw_Operation selects the work. "LoadBarChart" is the only value this class sets or
            // handles.
            if (bgw_Operation == "LoadBarChart")
                LoadStatistics(worker, e);
        }

        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Check whether there has been an error
            if (e.Error != null)
            {
                UiMessage.Display(LangResource.LangResource.AllSStatsMsgError, e.Error.Message, UiMessage.eType.Error);
                // After an error the worker is started again. bgw_loopIndex is not reset here, so
                // the loop starts from the stored index.
                bgw.RunWorkerAsync();
            }
            else
            {
                // A cancelled run leaves bgw_loopIndex unchanged and does not rebuild the bars.
                if (e.Cancelled)
                {
                    return;
                }

                // Only a run that finishes without error or cancellation resets the index, so the
                // next Update starts again from the first server.
                bgw_loopIndex = 0;

                if (bgw_Operation == "LoadBarChart")
                    UiMessage.Display(LangResource.LangResource.AllSStatsMsgSuccess, "", UiMessage.eType.Info);

                // This runs on the thread that started the worker, after LoadStatistics has
                // finished, so the plot is rebuilt from the newly loaded drive info.
                UpdatePlotModel();
                CancelEnabled = bgw.IsBusy;
                StartEnabled = !bgw.IsBusy;
            }
        }
        #endregion

        #region BackgroundWorkerSupportingFunctions

        private void LoadStatistics(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // The loop starts at bgw_loopIndex instead of 0, so a run started again after an error
            // continues from the stored index.
            for (int i = bgw_loopIndex; i < ServerList.Count; i++)
            {
                // The index is advanced before LoadDriveInfo and counts every server, so it
                // follows the list position; servers that could not connect are skipped without
                // loading.
                bgw_loopIndex++;
                if (ServerList[i].CouldConnect)
                {
                    ServerViewModel svm = ServerList[i];
                    svm.LoadDriveInfo();
                }
            }
        }

        #endregion

        #region Commands

        public ICommand UpdateCommand
        {
            get
            {
                if (_updateCommand == null)
                {
                    _updateCommand = new RelayCommand(param => this.Update());
                }
                return _updateCommand;
            }
        }

        public ICommand ResetAxesCommand
        {
            get
            {
                if (_resetAxesCommand == null)
                {
                    _resetAxesCommand = new RelayCommand(param => this.ResetAxes());
                }
                return _resetAxesCommand;
            }
        }

        public ICommand ScaleXAxisCommand
        {
            get
            {
                if (_scaleXAxisCommand == null)
                {
                    _scaleXAxisCommand = new RelayCommand(param => this.ScaleXAxis());
                }
                return _scaleXAxisCommand;
            }
        }
        #endregion

        #region IHandleMultiLingue
        public override void UpdateLanguage()
        {
            // Single requires exactly one axis at the top position; PlotColumnModel adds only the
            // value axis there.
            LinearAxis valueAxis = Plot.Axes.Where(a => a.Position == AxisPosition.Top).Single() as LinearAxis;
            valueAxis.Title = LangResource.LangResource.AllSStatsPlot;

            if (this.Plot.Series.Count != 0)
            {
                // The cast holds because this class adds only BarSeries to the plot.
                foreach (BarSeries item in this.Plot.Series)
                {
                    item.ToolTip = LangResource.LangResource.AllSStatsTT;
                }
            }

            if (Plot.Annotations.Count != 0)
            {
                // The cast holds because AddWarningMessage is the only place that adds
                // annotations, and it adds only TextAnnotation.
                foreach (TextAnnotation item in Plot.Annotations)
                {
                    item.Text = LangResource.LangResource.AllSStatsWarning;
                }
            }
            Plot.InvalidatePlot(true);
            DisplayName = LangResource.LangResource.AllSStatsTitle;
        }
        #endregion
        // Updates statistics based on the database information
        // Changes the elements based on if the threshold is %based or MB/bytes based
        #region PlotModel

        private void UpdatePlotModel()
        {
            // Clear barseries if there are any.
            if (this.Plot.Series.Count != 0)
                this.Plot.Series.Clear();
            // The warnings and the drive labels are built anew with the bars below.
            this.Plot.Annotations.Clear();
            CategoryAxis categoryAxis = Plot.Axes.Where(a => a.Position == AxisPosition.Left).Single() as CategoryAxis;
            categoryAxis.Labels.Clear();

            // ser is the category row index, so it counts drives in the order the axis labels
            // are added below. With drives "C" and "D" on one server, "D" is row 0 and "C" is
            // row 1.
            int ser = 0; // Used for checking which category is being worked on for the barseries
            foreach (ServerViewModel svm in ServerList)
            {
                // Each drive's label is added with its bars, so bars and warnings land on that
                // drive's label.
                foreach (FIDisk fid in svm.Disks.OrderByDescending(n => n.Name)) // DRIVES
                {
                    categoryAxis.Labels.Add(svm.Name + " - " + fid.Name);
                    // Create new barseries for each drive and and fill it with values
                    BarSeries fidSeries = new BarSeries();
                    fidSeries.IsStacked = true;
                    fidSeries.StrokeThickness = 1;
                    fidSeries.Title = fid.Name;

                    // Bytes to GB with a factor of 1024 at each step, so 1073741824 bytes becomes
                    // 1.0.
                    double newValue_used = Convert.ToDouble(fid.UsedSpace) / 1024 / 1024 / 1024;
                    double newValue_free = Convert.ToDouble(fid.FreeSpace) / 1024 / 1024 / 1024;

                    // Add used and free space to their respective categories ("SERVER" - "Drive")
                    fidSeries.Items.Add(new BarItem(newValue_used, ser));
                    // Used and free space both go to row ser, so free space stacks after used
                    // space on the same row.
                    fidSeries.Items.Add(new BarItem(newValue_free, ser));

                    // DEFINE COLOUR, check settings for server & drive & server & drive & sql & log & data(if sql) & crit. threshold and so forth
                    fidSeries.Items[0].Color = GetUsedSpaceColor(fidSeries, svm.Name, fid);
                    // Define the color for the freespace based on the Thresholds found in generated from settingsviewmodel
                    fidSeries.Items[1].Color = GetFreeSpaceColor(fidSeries, svm.Name, fid, ser);
                    fidSeries.BarWidth = 0.2;

                    // Add freespace to the stack
                    this.Plot.Series.Add(fidSeries);

                    ser++;
                }
            }
            this.Plot.InvalidatePlot(true);
        }

        private void PlotColumnModel()
        {
            Plot.IsLegendVisible = false;

            // nr.1 on the Plot, labels of servers, drives, etc, kategory axis
            CategoryAxis categoryAxis = new CategoryAxis();
            categoryAxis.MinorStep = 1;
            categoryAxis.Position = AxisPosition.Left;
            categoryAxis.GapWidth = 0.5;
            categoryAxis.FontWeight = 700;
            // Labels are added in the same server and descending drive-name order as the bars, so
            // label index n matches category n.
            foreach (ServerViewModel svm in ServerList)
            {
                foreach (FIDisk fid in svm.Disks.OrderByDescending(n => n.Name))
                {
                    categoryAxis.Labels.Add(svm.Name + " - " + fid.Name);
                }
            }
            Plot.Axes.Add(categoryAxis);

            // nr.2 on the Plot, sizing, range, soecific size labels
            LinearAxis valueAxis = new LinearAxis();
            // The value axis cannot be panned or zoomed below 1 GB.
            valueAxis.AbsoluteMinimum = 1;
            valueAxis.MaximumPadding = 0.06;
            valueAxis.MinimumPadding = 0.00;
            valueAxis.Position = AxisPosition.Top; // The top side of the plot.                
            valueAxis.Title = LangResource.LangResource.AllSStatsPlot;
            valueAxis.TitleFontWeight = 700;
            valueAxis.TitleFontSize = 16;
            valueAxis.FontWeight = 700;
            valueAxis.AxisTitleDistance = 15;
            valueAxis.AxisTickToLabelDistance = 2;
            valueAxis.MajorGridlineColor = OxyColors.Gray;
            valueAxis.MajorGridlineStyle = LineStyle.Solid;
            valueAxis.MajorGridlineThickness = 1;
            Plot.Axes.Add(valueAxis);


            // Builds the first set of bars from the drive data the servers hold at construction
            // time, before any background load.
            int ser = 0;
            foreach (ServerViewModel svm in ServerList)
            {
                foreach (FIDisk fid in svm.Disks.OrderByDescending(n => n.Name))
                {
                    BarSeries fidSeries = new BarSeries();
                    fidSeries.IsStacked = true;
                    fidSeries.StrokeThickness = 1;
                    fidSeries.Title = fid.Name;

                    double newValue_used = Convert.ToDouble(fid.UsedSpace) / 1024 / 1024 / 1024;
                    double newValue_free = Convert.ToDouble(fid.FreeSpace) / 1024 / 1024 / 1024;

                    // First bar is holding usedSpace
                    fidSeries.Items.Add(new BarItem(newValue_used, ser));
                    // Second bar is freespace
                    fidSeries.Items.Add(new BarItem(newValue_free, ser));

                    // DEFINE COLOUR, check settings for server & drive & server & drive & sql & log & data(if sql) & crit. threshold and so forth
                    fidSeries.Items[0].Color = GetUsedSpaceColor(fidSeries, svm.Name, fid);
                    // Define the color for the freespace based on the Thresholds found in generated from settingsviewmodel
                    fidSeries.Items[1].Color = GetFreeSpaceColor(fidSeries, svm.Name, fid, ser);
                    fidSeries.BarWidth = 0.2;
                    Plot.Series.Add(fidSeries);

                    ser++;
                }
            }
        }

        // Returns the colour for the Used Space Bar in the given barseries
        // Used Space is always coloured with the color set in settings. It does not depend on thresholds
        // Same goes for the Total Space. 
        private OxyColor GetUsedSpaceColor(BarSeries bSeries, string server, FIDisk disk)
        {
            // Standard color
            OxyColor cUsed = OxyColors.Gray;

            // Query using LINQ to check if there server/disk has available server threshold
            if (App.Settings.DiskThresholds.Any(i => i.Server == server & i.Disk == disk.Name))
            {
                // Grab the latest server/disk threshold
                DiskThreshold lastThreshold = App.Settings.DiskThresholds.Where(i => i.Server == server & i.Disk == disk.Name).Last();
                cUsed = OxyColor.FromRgb(lastThreshold.UsedSpaceColor.R, lastThreshold.UsedSpaceColor.G, lastThreshold.UsedSpaceColor.B);
            }
            else
            {
                // Grab the latest general disktypr threshold w/ the current disktypes name
                DiskThreshold lastThreshold = App.Settings.DiskThresholds.Where(i => string.IsNullOrEmpty(i.Server) & string.IsNullOrEmpty(i.Disk) & i.DiskType == disk.DiskType).Last();
                cUsed = OxyColor.FromRgb(lastThreshold.UsedSpaceColor.R, lastThreshold.UsedSpaceColor.G, lastThreshold.UsedSpaceColor.B);
            }
            return cUsed;
        }

        private OxyColor GetFreeSpaceColor(BarSeries bSeries, string server, FIDisk disk, int category)
        {
            // Standard color
            OxyColor cFree = OxyColors.Gray;

            // Values for calculation
            double usedSpace = Convert.ToDouble(disk.UsedSpace) / 1024 / 1024 / 1024;  // From bytes -> GB
            double freeSpace = Convert.ToDouble(disk.FreeSpace) / 1024 / 1024 / 1024;  // From bytes -> GB

            // If there is server/disk specific threshold available: Use it.
            if (App.Settings.DiskThresholds.Any(i => i.Server == server & i.Disk == disk.Name))
            {
                DiskThreshold lastThreshold = App.Settings.DiskThresholds.Where(i => i.Server == server & i.Disk == disk.Name).Last();
                // When RelativeOrAbsolute is true, Threshold is a percentage of total space;
                // otherwise it is a number of GB.
                if (lastThreshold.RelativeOrAbsolute)
                {
                    double totalSpace = usedSpace + freeSpace;

                    // Check relative threshold     : Calculate freeSpace into % and check against Threshold
                    // Set Relative threshold color : Set the Color to Threshold if % of FreeSpace is below threshold
                    if (freeSpace <= totalSpace * lastThreshold.Threshold / 100)
                    {
                        cFree = OxyColor.FromRgb(lastThreshold.ThresholdColor.R, lastThreshold.ThresholdColor.G, lastThreshold.ThresholdColor.B);
                        // A drive with exactly 0 GB free still gets the threshold colour but no
                        // warning label.
                        if (freeSpace != 0)
                            AddWarningMessage(lastThreshold, usedSpace, freeSpace, category);
                    }
                    else if (freeSpace > totalSpace * lastThreshold.Threshold / 100) // Else, set the Color to FreeSpace
                        cFree = OxyColor.FromRgb(lastThreshold.FreeSpaceColor.R, lastThreshold.FreeSpaceColor.G, lastThreshold.FreeSpaceColor.B);

                }
                else if (!lastThreshold.RelativeOrAbsolute)
                {
                    // Check absolute threshold     : Check freeSpace against Threshold
                    // Set Absolute threshold color : Set the Color to Threshold if FreeSpace is below threshold
                    if (freeSpace <= lastThreshold.Threshold)
                    {
                        cFree = OxyColor.FromRgb(lastThreshold.ThresholdColor.R, lastThreshold.ThresholdColor.G, lastThreshold.ThresholdColor.B);
                        if (freeSpace != 0)
                            AddWarningMessage(lastThreshold, usedSpace, freeSpace, category);
                    }
                    else if (freeSpace > lastThreshold.Threshold)  // Set the Color to FreeSpace
                        cFree = OxyColor.FromRgb(lastThreshold.FreeSpaceColor.R, lastThreshold.FreeSpaceColor.G, lastThreshold.FreeSpaceColor.B);
                }
            }
            // Else, use use Disktype threshold if available
            else
            {
                // Same fallback as in GetUsedSpaceColor: the last general entry for this disk
                // type, which must exist.
                DiskThreshold lastThreshold = App.Settings.DiskThresholds.Where(i => string.IsNullOrEmpty(i.Server) & string.IsNullOrEmpty(i.Disk) & i.DiskType == disk.DiskType).Last();
                if (lastThreshold.RelativeOrAbsolute)
                {
                    double totalSpace = usedSpace + freeSpace;

                    // Check relative threshold     : Calculate freeSpace into % and check against Threshold
                    // Set Relative threshold color : Set the Color to Threshold if % of FreeSpace is below threshold
                    if (freeSpace <= totalSpace * lastThreshold.Threshold / 100)
                    {
                        cFree = OxyColor.FromRgb(lastThreshold.ThresholdColor.R, lastThreshold.ThresholdColor.G, lastThreshold.ThresholdColor.B);
                        if (freeSpace != 0)
                            AddWarningMessage(lastThreshold, usedSpace, freeSpace, category);
                    }
                    else if (freeSpace > totalSpace * lastThreshold.Threshold / 100) // Else, set the Color to FreeSpace
                        cFree = OxyColor.FromRgb(lastThreshold.FreeSpaceColor.R, lastThreshold.FreeSpaceColor.G, lastThreshold.FreeSpaceColor.B);

                }
                else if (!lastThreshold.RelativeOrAbsolute)
                {
                    // Check absolute threshold     : Check freeSpace against Threshold
                    // Set Absolute threshold color : Set the Color to Threshold if FreeSpace is below threshold
                    if (freeSpace <= lastThreshold.Threshold)
                    {
                        cFree = OxyColor.FromRgb(lastThreshold.ThresholdColor.R, lastThreshold.ThresholdColor.G, lastThreshold.ThresholdColor.B);
                        if (freeSpace != 0)
                            AddWarningMessage(lastThreshold, usedSpace, freeSpace, category);
                    }
                    else if (freeSpace > lastThreshold.Threshold)  // Set the Color to FreeSpace
                        cFree = OxyColor.FromRgb(lastThreshold.FreeSpaceColor.R, lastThreshold.FreeSpaceColor.G, lastThreshold.FreeSpaceColor.B);
                }
            }
            // The tooltip is set here, so every series built through this method carries it;
            // UpdateLanguage later replaces it with the text for the current language.
            bSeries.ToolTip = LangResource.LangResource.AllSStatsTT;

            return cFree;
        }

        // Add a warningmessage next to threshold criterium
        // Note: This is being overlapped if there are multiple bars for a single category
        private void AddWarningMessage(DiskThreshold dThresh, double usedSpace, double freeSpace, int category)
        {
            TextAnnotation ta = new TextAnnotation();
            ta.Text = LangResource.LangResource.AllSStatsWarning;
            ta.StrokeThickness = 0;
            ta.FontWeight = 700;
            ta.TextVerticalAlignment = OxyPlot.VerticalAlignment.Middle;
            ta.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;

            double warningMargin = 10;
            // The label is placed 10 GB to the right of the end of the stacked bar on the drive's
            // row. For example, 80 GB used and 20 GB free put it at x = 110.
            ta.TextPosition = new DataPoint(usedSpace + freeSpace + warningMargin, category);
            Plot.Annotations.Add(ta);
        }
        #endregion

        private void Update()
        {
            // Check if ServerList is loaded
            if (ServerList.Count != 0)
            {
                bgw_Operation = "LoadBarChart";
                // RunWorkerAsync throws InvalidOperationException if the worker is still busy; the
                // StartEnabled flag set below reflects whether a run is in progress.
                bgw.RunWorkerAsync();
                this.StartEnabled = !bgw.IsBusy;
                this.CancelEnabled = bgw.IsBusy;
            }
            else
                // No Servers Loaded.
                UiMessage.Display(LangResource.LangResource.AllSStatsMsgEmpty, "", UiMessage.eType.Info);
        }

        private void ResetAxes()
        {
            Axis xa = Plot.DefaultXAxis;
            // NaN clears fixed limits, so after Reset the axis scales to the data again.
            xa.Maximum = double.NaN;
            xa.Minimum = double.NaN;
            xa.Reset();
            // Only zoom and pan are reset on the Y axis; it never gets fixed limits in this class.
            Plot.DefaultYAxis.Reset();
            Plot.InvalidatePlot(true);
        }

        private void ScaleXAxis()
        {
            Axis xa = Plot.DefaultXAxis;
            // MinX and MaxX are public properties with change notification, so the limits come
            // from whatever is bound to them; this command applies them as fixed limits on the X
            // axis.
            xa.Minimum = MinX;
            xa.Maximum = MaxX;
            xa.Reset();
            Plot.InvalidatePlot(true);
        }

        public double MinX
        {
            get { return minX; }
            // Change notification fires only when the value actually changes.
            set { if (value != minX) { minX = value; OnPropertyChanged("MinX"); } }
        }

        public double MaxX
        {
            get { return maxX; }
            set { if (value != maxX) { maxX = value; OnPropertyChanged("MaxX"); } }
        }
    }
}
