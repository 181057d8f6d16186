/*
 * Drives view models and one data access call without WPF, through the same commands, setters and
 * collections the views bind, and checks the result in their flags, collections and the status
 * texts sent to a monitor. Model and Tree build fresh inputs for each test. A test that checks
 * messages attaches its own monitor right before the call it examines. The statistics test first
 * waits for the ping pass that the server list starts in its constructor, so a server it adds
 * later is not pinged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using DbControl.DataAccess;
using DbControl.Model;
using DbControl.ViewModel;
using Xunit;
using Lang = DbControl.LangResource.LangResource;

namespace DbControl.Tests
{
    /// <summary>
    /// The view models' jobs that run without WPF, through the commands and setters the views
    /// bind.
    /// </summary>
    public class ViewModelTests
    {
        /// <summary>
        /// A new GUID file name in the temp folder keeps each test's model apart from the others.
        /// The line is added before PropagateLineName runs, so that call sees it.
        /// </summary>
        private static FactoryModel Model()
        {
            var model = new FactoryModel(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"));
            model.Lines.Add(new FILine("Line1"));
            model.PropagateLineName();
            return model;
        }

        /// <summary>
        /// The tree and its database list get the same repository and workspace collection. The
        /// tree's second constructor argument is passed as null.
        /// </summary>
        private static FactoryTreeViewModel Tree(FactoryModel model)
        {
            var workspaces = new ObservableCollection<WorkspaceViewModel>();
            var repository = new DbObjectRepository();
            return new FactoryTreeViewModel(new AllDbObjectsViewModel(repository, workspaces, model), null, model, repository, workspaces);
        }

        [Fact]
        public void DistributionTargetsAreTheReachableServers()
        {
            var model = Model();
            model.Server.Add(new FIServer("SRV01") { CouldConnect = true });
            model.Server.Add(new FIServer("SRV02"));
            var distribute = new DistributeFilesViewModel(model);

            // SelectAll picks only the server with CouldConnect set, so SRV01 is selected and
            // SRV02, left at its default, is not.
            distribute.SelectAllCommand.Execute(null);
            Assert.Equal(new[] { "SRV01" }, distribute.SelectedServers.Select(s => s.Name));
            distribute.ClearSelectionCommand.Execute(null);
            Assert.Empty(distribute.SelectedServers);
        }

        [Fact]
        public void TaskOfALineAddedLaterAppearsInTheTree()
        {
            var model = Model();
            var tree = Tree(model);
            var line = new FILine("Line2");
            line.PropagateLineName("Line2");
            // Line2 is added after Tree has already built its nodes.
            model.Lines.Add(line);

            // Adding the task after the tree exists checks that the tree follows later changes to
            // the model's collections.
            line.Tasks.Tasks.Add(new FITask("Cleanup", "Line2", TaskType.CleanupDb, new FIServer("SRV01")));

            // The tasks node is found by the type of the object it wraps, FITasks, not by a
            // display name.
            var tasks = tree.FirstGeneration.Single(n => n.Name == "Line2").Children.Single(c => c._serializableObject is FITasks);
            Assert.Single(tasks.Children);
        }

        [Fact]
        public void FirstArchiveEntryCanBeCreatedOnceALocationIsLoaded()
        {
            var tasks = new AllTaskObjectsViewModel(new TaskObjectRepository(), Model());
            // The command stays disabled until ManageFilesSettings holds a location.
            Assert.False(tasks.CreateArchiveTaskCommand.CanExecute(null));

            tasks.ManageFilesSettings = new ManageFilesModel(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"));
            Assert.True(tasks.CreateArchiveTaskCommand.CanExecute(null));
            tasks.CreateArchiveTaskCommand.Execute(null);

            Assert.True(Assert.Single(tasks.ArchiveTasks).IsNewTask);
        }

        [Fact]
        public void OpenStatisticsTabOfAServerIsNotOpenedAgain()
        {
            var workspaces = new ObservableCollection<WorkspaceViewModel>();
            var servers = new AllServerViewModel(workspaces, Model());
            // The ping pass the constructor starts must end before a server is added, or it pings it.
            Assert.True(SpinWait.SpinUntil(() => servers.StartEnabled, 10000));
            var server = new ServerViewModel(new FIServer("SRV01") { CouldConnect = true }) { IsSelected = true };
            servers.AllServers.Add(server);
            // The statistics tab of the selected server is already open before the command runs.
            workspaces.Add(new ServerStatisticsViewModel(server));
            var shown = new List<string>();
            UiMessage.AttachMessageMonitor((status, log, type) => shown.Add(status));

            servers.LoadStatisticsCommand.Execute(null);

            // The command reports that the tab is open and adds no second workspace.
            Assert.Equal(new[] { Lang.AllServerMsgOpen }, shown);
            Assert.Single(workspaces);
        }

        [Fact]
        public void FailedLogShrinkIsReportedAsFailure()
        {
            var shown = new List<string>();
            UiMessage.AttachMessageMonitor((status, log, type) => shown.Add(status));

            // The connection goes to port 1 on the local host with a one-second timeout. The test
            // expects it to fail there.
            SqlDbObjectsAccess.ShrinkLogfile(new SqlConnectionStringBuilder { DataSource = "127.0.0.1,1", InitialCatalog = "Line1_Results", ConnectTimeout = 1 });

            // The failure text starts with the database name, then the shrink failure text, then
            // the details text.
            Assert.Equal(new[] { "Line1_Results" + Lang.SqlMsgLogShrinkFail + Lang.AppMsgDetails }, shown);
        }

        [Fact]
        public void ChangedOwnerIsNotified()
        {
            var table = new DbTableObjectViewModel(new DbTableObject("MainData", "dbo", 0));
            var changed = new List<string>();
            table.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Setting Owner raises PropertyChanged once, with the name "Owner".
            table.Owner = "archive";

            Assert.Equal(new[] { "Owner" }, changed);
        }
    }
}
