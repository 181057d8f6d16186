using System.Runtime.Serialization;
using DbControl.Model;
using DbControl.ViewModel;
using Xunit;

namespace DbControl.Tests
{
    /// <summary>
    /// The archive entries' and the paths page's jobs that run without WPF.
    /// </summary>
    public class TaskMendTests
    {
        [Fact]
        public void ActionPickedOnANewArchiveEntryIsKept()
        {
            var entry = new ArchiveTaskViewModel();
            entry.Source = @"D:\Data";

            entry.ArcTask = ArchiveTask.Move;

            Assert.Equal(new object[] { ArchiveType.Backup, ArchiveTask.Move, "MoveFiles.bat", @"D:\Data" },
                new object[] { entry.ArcType, entry.ArcTask, entry.Execute, entry.Source });
        }

        [Fact]
        public void PathsAreSavedOnlyWhenValid()
        {
            // The constructor reads App.Settings, which needs a running WPF application.
            var paths = (AppPathsViewModel)FormatterServices.GetUninitializedObject(typeof(AppPathsViewModel));
            paths.ApObject = AppPaths.CreateAppPath(" ", "FactoryData.xml", @"C:\CleanupDb.exe", @"C:\DbControl\", @"C:\ManageFiles.exe", @"C:\ManageFiles\");

            Assert.False(paths.SaveCommand.CanExecute(null));
        }
    }
}
