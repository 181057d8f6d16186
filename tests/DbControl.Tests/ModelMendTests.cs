using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using DbControl.Model;
using DbControl.ViewModel;
using Xunit;

namespace DbControl.Tests
{
    /// <summary>
    /// The factory model and the deletion settings' view model on plain input.
    /// </summary>
    public class ModelMendTests
    {
        /// <summary>
        /// The start's steps on a line whose SQL server has no location, which CheckElements
        /// reports.
        /// </summary>
        [Fact]
        public void LineWhoseSqlServerHasNoLocationKeepsItsOtherServers()
        {
            var model = new FactoryModel(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"));
            var line = new FILine("Line1", new FIServer("SRV01"));
            line.ResultDb.SqlServer = new FISqlServer("SQL1", null, true);
            model.Lines.Add(line);

            model.GetServer();
            model.CheckElements();

            Assert.Equal(new[] { "SRV01" }, model.Server.Select(s => s.Name));
        }

        /// <summary>
        /// Loading a database fills the radio group from its protocol case; the view model's
        /// constructor reads App, so it is made without it, and the load's SQL part is left out.
        /// </summary>
        [Fact]
        public void ProtocolCaseOfTheNextDatabaseIsTheOnlyOneSelected()
        {
            var settings = (DeleteSettingsObjectViewModel)FormatterServices.GetUninitializedObject(typeof(DeleteSettingsObjectViewModel));
            var fill = typeof(DeleteSettingsObjectViewModel).GetMethod("FillProperties", BindingFlags.Instance | BindingFlags.NonPublic);

            settings.dsObject = new DeleteSettingsObject { CaseProtocol = 1 };
            fill.Invoke(settings, null);
            settings.dsObject = new DeleteSettingsObject { CaseProtocol = 3 };
            fill.Invoke(settings, null);

            Assert.Equal(new[] { false, false, true, false }, new[] { settings.BoolCase1, settings.BoolCase2, settings.BoolCase3, settings.BoolCase4 });
        }
    }
}
