/*
 * Wraps a list of SqlObject that starts empty, not null, after construction.
 */
using System.Collections.Generic;

namespace DbControl.Model
{
    public class SqlObjectList
    {
        public List<SqlObject> Objects { get; set; }

        public SqlObjectList()
        {
            Objects = new List<SqlObject>();
        }
    }
}
