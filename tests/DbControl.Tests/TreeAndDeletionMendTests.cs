/*
 * Checks the splitting of SQL script batches, the masked password edit of the result database, the
 * selection in the factory tree, and how a failed module tree save is reported. Private members
 * are reached through reflection, and view models whose constructors read App are made
 * uninitialized, with their fields set by hand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Text;
using DbControl.DataAccess;
using DbControl.Model;
using DbControl.ViewModel;
using Xunit;

namespace DbControl.Tests
{
    /// <summary>
    /// Script batches, the result database's password and the factory tree's selection, through
    /// the paths the views and the script runs take.
    /// </summary>
    public class TreeAndDeletionMendTests
    {
        [Fact]
        public void LastBatchWithoutGoIsRun()
        {
            // GetNextCommand is private and static. It returns true while it has put a batch into
            // the builder.
            var next = typeof(SqlDbObjectsAccess).GetMethod("GetNextCommand", BindingFlags.NonPublic | BindingFlags.Static);
            var reader = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes("SELECT 1\r\nGO\r\nSELECT 2\r\n")));
            var batch = new StringBuilder();
            var batches = new List<string>();

            while ((bool)next.Invoke(null, new object[] { reader, batch }))
                batches.Add(batch.ToString());

            // With the input "SELECT 1", "GO", "SELECT 2", the GO line is left out, and the last
            // batch is returned even without a closing GO. The builder holds only the current
            // batch each time.
            Assert.Equal(new[] { "SELECT 1\r\n", "SELECT 2\r\n" }, batches);
        }

        [Fact]
        public void EditedMaskedPasswordKeepsTheStoredCharacters()
        {
            var db = new FISqlDb("Line1_Results", "Line1", new FISqlServer("", new FIServer("SRV01"), false, "cleanup", "Secret"));
            var editor = new FIResultDbViewModel(db, null, new DbObjectRepository());

            // Appending one character to whatever the getter shows stores "Secret1", so the stored
            // characters are kept.
            editor.Password = editor.Password + "1";

            Assert.Equal("Secret1", db.SqlServer.Password);
        }

        [Fact]
        public void OldNodeDeselectedAfterTheNewOneIsSelectedLeavesTheNewOneSelected()
        {
            var model = new FactoryModel(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"));
            model.Lines.Add(new FILine("Line1"));
            model.Lines.Add(new FILine("Line2"));
            var repository = new DbObjectRepository();
            var workspaces = new ObservableCollection<WorkspaceViewModel>();
            var tree = new FactoryTreeViewModel(new AllDbObjectsViewModel(repository, workspaces, model), null, model, repository, workspaces);
            var (line1, line2) = (tree.FirstGeneration[0], tree.FirstGeneration[1]);

            // Line2 is selected before line1 is deselected. Deselecting a node that is no longer
            // current must not clear the tree's selection.
            line1.IsSelected = true;
            line2.IsSelected = true;
            line1.IsSelected = false;

            Assert.Same(line2, tree.SelectedModel);
        }

        /// <summary>
        /// Saving a module tree that can't be written shows the serializer's error and no success
        /// text; the view model's constructor reads App, so it is made without it.
        /// </summary>
        [Fact]
        public void FailedModuleTreeSaveIsNotReportedAsSaved()
        {
            var shown = new List<string>();
            UiMessage.AttachMessageMonitor((status, log, type) => shown.Add(status));
            var shrink = (ShrinkDbTreeViewModel)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(ShrinkDbTreeViewModel));
            // The GUID folder is never created, so writing the file fails.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "ShrinkDbConf.xml");
            // The constructor was skipped, so the private _modTree field is set directly.
            typeof(ShrinkDbTreeViewModel).GetField("_modTree", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(shrink, new ModuleTree(path));

            shrink.SaveCommand.Execute(null);

            // Only the serializer's failure text is shown, with the path first, and no success
            // text.
            Assert.Equal(new[] { path + " " + DbControl.LangResource.LangResource.ObjSerFileFail + DbControl.LangResource.LangResource.AppMsgDetails }, shown);
        }
    }
}
