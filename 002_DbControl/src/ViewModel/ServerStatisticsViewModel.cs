/*
 * Shows a server's disk usage as an OxyPlot pie chart. One red slice shows the space used across
 * all disks, and each disk then gets a slice for its free space, all as fractions of the combined
 * size. The constructor builds the color list and the first chart from ServerVM.Disks. Update
 * reloads drive data and rebuilds the series. UpdateLanguage relabels the title, the used slice
 * and the tab name without recomputing values, and ExportToPDF writes the current plot to a PDF
 * file.
 */
using DbControl.LangResource;
using DbControl.Model;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.IO;

namespace DbControl.ViewModel
{
    public class ServerStatisticsViewModel : WorkspaceViewModel
    {
        #region fields

        private RelayCommand _updateCommand;
        private ServerViewModel serverVM;
        private PlotModel plot;
        /// <summary>
        /// Fill colors for the disk slices, used in order and repeated from the start when there
        /// are more disks than colors.
        /// </summary>
        private List<OxyColor> colorList;
        #endregion

        #region properties
        public ServerViewModel ServerVM
        {
            get
            {
                return serverVM;
            }
            set
            {
                serverVM = value;
                OnPropertyChanged("ServerVM");
            }
        }
        public PlotModel Plot
        {
            get
            {
                return plot;
            }
            set
            {
                plot = value;
                OnPropertyChanged("Plot");
            }
        }
        public override string DisplayName { get { return base.DisplayName; } protected set { base.DisplayName = value; OnPropertyChanged("DisplayName"); } }

        #endregion


        #region constructor
        public ServerStatisticsViewModel(ServerViewModel serverVM)
        {
            if (serverVM == null) throw new ArgumentNullException("serverVM");
            ServerVM = serverVM;
            DisplayName = LangResource.LangResource.SStatsTitle + " (" + ServerVM.Name + ")";
            Plot = new PlotModel();
            // GetColors has to run before PlotPieModel, which indexes colorList.
            GetColors();
            PlotPieModel();
        }

        #endregion

        #region Commands

        public ICommand UpdateCommand
        {
            get
            {
                if (_updateCommand == null)
                {
                    _updateCommand = new RelayCommand(param => Update());
                }
                return _updateCommand;
            }
        }

        #endregion // Commands


        private void PlotPieModel()
        {
            long gesamtsize = ServerVM.Disks.Sum(s => Convert.ToInt64(s.Size));
            long freespace = ServerVM.Disks.Sum(s => Convert.ToInt64(s.FreeSpace));
            // Example: disks of size 100 and 50 with 30 and 20 free give a total of 150, free
            // space of 50 and used space of 100; the slices are then 100/150 for used plus 30/150
            // and 20/150 for the disks, which together fill the pie.
            long used = (gesamtsize - freespace);

            // With no disks, or a total of zero, the chart is left as it was and no division by
            // zero happens below; an Update that finds no space keeps the previous series.
            if (gesamtsize != 0d)
            {
                // Clearing first lets Update rebuild without stacking a second series on top of
                // the old one.
                if (Plot.Series.Count != 0)
                    Plot.Series.Clear();

                Plot.Title = LangResource.LangResource.SStatsPlot;

                PieSeries pieSeries1 = new PieSeries();
                Plot.TitleFontSize = 14;
                Plot.TitlePadding = 10;

                // The used slice is always added first, and UpdateLanguage relies on that when it
                // relabels Slices[0].
                PieSlice used1 = new PieSlice(LangResource.LangResource.SStatsUsed, Convert.ToDouble(used) / Convert.ToDouble(gesamtsize))
                {
                    Fill = OxyColors.Red
                };
                pieSeries1.Slices.Add(used1);
                int count = 0;
                foreach (var disk in ServerVM.Disks)
                {
                    double sizepersent = Convert.ToDouble(disk.FreeSpace) / Convert.ToDouble(gesamtsize);

                    PieSlice pieSlice = new PieSlice(disk.Name, sizepersent)
                    {
                        Fill = colorList[count]
                    };
                    pieSeries1.Slices.Add(pieSlice);
                    // Wraps after the last color: with nine colors, the tenth disk gets Green
                    // again.
                    if (count + 1 >= colorList.Count)
                        count = 0;
                    else
                        count++;
                }


                pieSeries1.InsideLabelColor = OxyColors.White;
                pieSeries1.InsideLabelPosition = 0.8;
                pieSeries1.StrokeThickness = 2;
                pieSeries1.Diameter = 0.8;
                // Outside labels show each slice's percentage with no decimals.
                pieSeries1.OutsideLabelFormat = "{2:0}%";

                Plot.Series.Add(pieSeries1);
            }
        }
        //Implementation of the abstract UpdateLanguage() method from the WorkspaceViewModel.
        public override void UpdateLanguage()
        {
            Plot.Title = LangResource.LangResource.SStatsPlot;
            if (Plot.Series.Count != 0)
            {
                PieSeries pieSeries1 = Plot.Series[0] as PieSeries;
                // Slice 0 is replaced by a new slice carrying the translated label and the old
                // value and fill; the disk slices keep their disk names.
                pieSeries1.Slices[0] = new PieSlice(LangResource.LangResource.SStatsUsed, pieSeries1.Slices[0].Value) { Fill = pieSeries1.Slices[0].Fill };
            }
            Plot.InvalidatePlot(true);
            DisplayName = LangResource.LangResource.SStatsTitle + " (" + ServerVM.Name + ")";
        }
        public void ExportToPDF()
        {
            // The file name comes from the plot title and is relative, so the file lands in the
            // current working directory; File.Create replaces an existing file of that name.
            string exportPath = Plot.Title + ".PDF";
            using (Stream stream = File.Create(exportPath))
            {
                PdfExporter pdfExporter = new OxyPlot.PdfExporter();
                double standardWidth = Convert.ToDouble(600);
                double standardHeight = Convert.ToDouble(400);
                pdfExporter.Width = standardWidth;
                pdfExporter.Height = standardHeight;
                pdfExporter.Export(Plot, stream);
            }
        }
        private void Update()
        {
            try
            {
                // Drive data is reloaded before the chart is rebuilt; an exception from either
                // step is shown as an error message instead.
                ServerVM.LoadDriveInfo();
                PlotPieModel();
                UiMessage.Display(LangResource.LangResource.SStatsMsg, "", UiMessage.eType.Info);
            }
            catch (Exception ex)
            {
                UiMessage.Display(LangResource.LangResource.SStatsMsgFail, ex.Message, UiMessage.eType.Error);
            }
        }
        private void GetColors()
        {
            colorList = new List<OxyColor>();
            colorList.Add(OxyColors.Green);
            colorList.Add(OxyColors.LightGreen);
            colorList.Add(OxyColors.DarkGreen);
            colorList.Add(OxyColors.GreenYellow);
            colorList.Add(OxyColors.LawnGreen);
            colorList.Add(OxyColors.ForestGreen);
            colorList.Add(OxyColors.DarkSeaGreen);
            colorList.Add(OxyColors.DarkOliveGreen);
            colorList.Add(OxyColors.LightSeaGreen);
        }
    }
}
