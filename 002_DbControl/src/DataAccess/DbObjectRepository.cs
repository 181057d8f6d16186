/*
 * Keeps an in-memory list of database entries, skipping any entry whose Name and DataSource are
 * already present, and raises an event after each add or removal. Entries come from the
 * FactoryModel's databases, either all at once or one at a time, and each is created as a ResultDb
 * with its server's credentials. RemoveDbObjectsFromFactoryModel prunes entries whose Name and
 * Line no longer appear in the model. GetDbObjects returns a copy, while the DbObjects property
 * exposes the live list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DbControl.DataAccess
{
    public class DbObjectAddedEventArgs : EventArgs
    {
        public DbObjectAddedEventArgs(Model.DbObject newDbObject)
		{
			NewDbObject = newDbObject;
		}

		public Model.DbObject NewDbObject { get; private set; }
    }


    public class DbObjectRemovedEventArgs : EventArgs
    {
		public DbObjectRemovedEventArgs(Model.DbObject removedDbObject)
		{
			RemovedDbObject = removedDbObject;
		}

		public Model.DbObject RemovedDbObject { get; private set; }
	}
    
    public class DbObjectRepository
    {
		private List<Model.DbObject> dbObjects;

		/// <summary>
		/// The setter replaces the whole list without raising any events.
		/// </summary>
		public List<Model.DbObject> DbObjects { get => dbObjects; set => dbObjects = value; }

        public DbObjectRepository()
        {
            dbObjects = new List<Model.DbObject>();
        }

		public event EventHandler<DbObjectAddedEventArgs> DbObjectAdded;
		public event EventHandler<DbObjectRemovedEventArgs> DbObjectRemoved;

		public void AddDbObject(Model.DbObject dbObject)
		{
			if (dbObject == null) throw new ArgumentNullException(nameof(dbObject));
			// Duplicates are judged by Name plus DataSource, not by reference; on a match nothing
			// is added and no event fires.
			if (!DbObjects.Where(n => (n.Name == dbObject.Name) & (n.DataSource == dbObject.DataSource)).Any()) {
				DbObjects.Add(dbObject);
				DbObjectAdded?.Invoke(this, new DbObjectAddedEventArgs(dbObject));
			}
        }

        public void RemoveDbObject(Model.DbObject dbObject)
        {
			if (dbObject == null) throw new ArgumentNullException(nameof(dbObject));
			// DbObjectRemoved fires whenever an entry with the same Name and DataSource exists,
			// carrying the passed instance.
			if ((DbObjects.Where(n => (n.Name == dbObject.Name) & (n.DataSource == dbObject.DataSource) )).Any()) {
				DbObjects.Remove(dbObject);
				DbObjectRemoved?.Invoke(this, new DbObjectRemovedEventArgs(dbObject));
			}
        }

        public bool ContainsDbObject(Model.DbObject dbObject)
        {
			if (dbObject == null) throw new ArgumentNullException(nameof(dbObject));

			if ((DbObjects.Where(n => (n.Name == dbObject.Name) & (n.DataSource == dbObject.DataSource))).Any()) return true;
			else return false;
        }

		public void LoadDbObjectsFromFactoryModel(Model.FactoryModel factoryModel)
		{
			List<Model.FISqlDb> fIDb = factoryModel.GetDatabases();
			foreach(Model.FISqlDb dbo in fIDb) {
				// AddDbObject drops any database whose Name and DataSource are already loaded, so
				// repeated loads add only new ones.
				Model.DbObject dbObject = Model.DbObject.CreateDbObject(dbo.SqlServer.DataSource, dbo.Name, dbo.Line, Model.QuavoriaDbType.ResultDb, dbo.SqlServer.IntegratedSecurity, dbo.SqlServer.UserId, dbo.SqlServer.Password);	
				AddDbObject(dbObject);
			}
		}

		public void RemoveDbObjectsFromFactoryModel(Model.FactoryModel factoryModel)
		{
			List<Model.FISqlDb> fIDb = factoryModel.GetDatabases();
			for (int i=0; i < DbObjects.Count; i++) {
				Model.DbObject dbo = DbObjects[i];
				// An entry is kept only if some model database has its Name and Line; DataSource
				// is not compared here.
				if (!fIDb.Where(n => (n.Name == dbo.Name) & (n.Line == dbo.Line)).Any()) {
					// If entry 0 is removed, i becomes -1 and the loop's increment brings it back
					// to 0, so the entry that moved into slot 0 is checked next.
					i--; //Durch Entfernen eines Eintrags, würden sich die Indizes ändern.
					RemoveDbObject(dbo);
				}
			}
		}
        public void LoadDbObjectIntoRepository(Model.FISqlDb dbItem) {
            Model.DbObject dbObject = Model.DbObject.CreateDbObject(dbItem.SqlServer.DataSource, dbItem.Name, dbItem.Line, Model.QuavoriaDbType.ResultDb, dbItem.SqlServer.IntegratedSecurity, dbItem.SqlServer.UserId, dbItem.SqlServer.Password);
            AddDbObject(dbObject);
        }

		public List<Model.DbObject> GetDbObjects()
		{
            // Shallow copy: callers can iterate it while the repository changes, but the DbObject
            // instances are shared.
            return new List<Model.DbObject>(DbObjects);
		}
    }
}
