/*
 * Runs the background loads of the load and statistics view models under a SynchronizationContext
 * that holds the completions posted to it. Each test can then check the state while a run is still
 * unfinished, and afterwards finish it on the test thread. WithHeldCompletions installs the
 * context around a test and puts the previous one back. CountingView counts how often a plot asks
 * its view to redraw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using DbControl.DataAccess;
using DbControl.Model;
using DbControl.ViewModel;
using OxyPlot;
using Xunit;

namespace DbControl.Tests
{
    /// <summary>
    /// The load and statistics view models' background runs, completed on the test thread.
    /// </summary>
    public class StatisticsMendTests
    {
        /// <summary>
        /// Keeps the workers' completions until the test runs them, so a worker stays busy till then.
        /// </summary>
        private class HeldContext : SynchronizationContext
        {
            /// <summary>
            /// Post is called from worker threads while the test thread reads Count and RunHeld, so
            /// every access takes the lock.
            /// </summary>
            private readonly List<Action> held = new List<Action>();
            public int Count { get { lock (held) return held.Count; } }
            public override void Post(SendOrPostCallback d, object state) { lock (held) held.Add(() => d(state)); }
            public void RunHeld()
            {
                Action[] run;
                // The list is copied and cleared under the lock, and the actions run outside it.
                // Anything they post lands in the emptied list for a later RunHeld, not in the
                // array being run.
                lock (held) { run = held.ToArray(); held.Clear(); }
                foreach (Action a in run) a();
            }
        }

        /// <summary>
        /// Only InvalidatePlot does anything. The other members return null or empty values, since
        /// the plot needs an attached view but the test only counts redraws.
        /// </summary>
        private class CountingView : IPlotView
        {
            public int Invalidated;
            public void InvalidatePlot(bool updateData = true) { Invalidated++; }
            PlotModel IPlotView.ActualModel => null;
            OxyPlot.Model IView.ActualModel => null;
            IController IView.ActualController => null;
            OxyRect IView.ClientArea => OxyRect.Everything;
            void IPlotView.HideTracker() { }
            void IPlotView.ShowTracker(TrackerHitResult trackerHitResult) { }
            void IPlotView.SetClipboardText(string text) { }
            void IView.HideZoomRectangle() { }
            void IView.ShowZoomRectangle(OxyRect rectangle) { }
            void IView.SetCursorType(CursorType cursorType) { }
        }

        private static void WithHeldCompletions(Action<HeldContext> test)
        {
            // The previous context is restored even when the test throws, so later tests on this
            // thread post normally.
            var previous = SynchronizationContext.Current;
            var held = new HeldContext();
            SynchronizationContext.SetSynchronizationContext(held);
            try { test(held); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        [Fact]
        public void FailedSingleDatabaseLoadFreesStart()
        {
            WithHeldCompletions(held =>
            {
                var dbs = new AllDbObjectsViewModel(new DbObjectRepository(), new ObservableCollection<WorkspaceViewModel>(),
                    new FactoryModel(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml")));

                // Without a WPF application the load throws.
                dbs.LoadSingleDb(DbObject.CreateDbObject("127.0.0.1,1", "Line1_Results", "Line1", QuavoriaDbType.ResultDb, true));
                // One held completion means the first load has finished its work but not its
                // completion, so the view model still counts it as running.
                Assert.True(SpinWait.SpinUntil(() => held.Count == 1, 10000));
                // A second database created while the first one's load runs.
                dbs.LoadSingleDb(DbObject.CreateDbObject("127.0.0.1,1", "Line2_Results", "Line2", QuavoriaDbType.ResultDb, true));
                // Start stays disabled while the first load's completion is held.
                Assert.False(dbs.StartEnabled);
                held.RunHeld();

                // Running the held completion, which comes from a failed load, enables Start again
                // and disables Cancel.
                Assert.True(dbs.StartEnabled);
                Assert.False(dbs.CancelEnabled);
            });
        }

        [Fact]
        public void ServerChartIsRedrawnAfterALoad()
        {
            WithHeldCompletions(held =>
            {
                var stats = new AllServerStatisticsViewModel(new List<ServerViewModel> { new ServerViewModel(new FIServer("SRV01")) });
                var view = new CountingView();
                ((IPlotModel)stats.Plot).AttachPlotView(view);

                stats.UpdateCommand.Execute(null);
                // The update posts one completion, and the plot is not redrawn before it runs.
                Assert.True(SpinWait.SpinUntil(() => held.Count == 1, 10000));
                held.RunHeld();

                // The held completion redraws the chart exactly once.
                Assert.Equal(1, view.Invalidated);
            });
        }
    }
}
