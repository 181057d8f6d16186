/*
 * Wraps a list of DbTableObject that starts empty, not null, after construction.
 */
using System.Collections.Generic;

namespace DbControl.Model
{
    public class DbTableObjectList
    {
        public List<DbTableObject> Objects { get; set; }

        public DbTableObjectList()
        {
            Objects = new List<DbTableObject>();
        }
    }
}
