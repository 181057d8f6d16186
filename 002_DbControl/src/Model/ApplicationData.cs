/*
 * Plain data holders for the model. A selection pairs an instrument number and a module name with
 * an item. A reference record describes a column that points at a column of another table and
 * carries a display name. An id/name table holds rows that each carry an optional filter id and
 * the name of a parent table.
 */
using System.Collections.Generic;

namespace DbControl.Model
{
    public class ClavisIndexSelection
    {
        public int      Instrument { get; set; }
        public string   Module     { get; set; }
        public ViewModel.IdNameTableItemViewModel Item { get; set; }

        public ClavisIndexSelection() { }
        public ClavisIndexSelection(int instrument, string module, ViewModel.IdNameTableItemViewModel item)
        {
            Instrument  = instrument;
            Module      = module;
            Item        = item;
        }
    }

    public class ParamDbTableReferences
    {
        public string BaseTable         { get; set; }
        public string BaseColumn        { get; set; }
        public string ReferencedTable   { get; set; }
        public string ReferencedColumn  { get; set; }
        public string DisplayName       { get; set; }
        
        public ParamDbTableReferences() { }
        /// <summary>
        /// The argument order puts the referenced column before the referenced table, which is the
        /// reverse of the property order, so positional callers must follow this signature.
        /// </summary>
        public ParamDbTableReferences(string baseTable, string baseColumn, string referencedColumn, string referencedTable, string displayName)
        {
            BaseTable           = baseTable;
            BaseColumn          = baseColumn;
            ReferencedColumn    = referencedColumn;
            ReferencedTable     = referencedTable;
            DisplayName         = displayName;
        }
    }

    public class IdNameTable
    {
        public string                  TableName { get; set; }
        public List<IdNameTableItem>   Items { get; set; }

        /// <summary>
        /// Both this constructor and the name constructor start with an empty list, so Items is not
        /// null after either of them.
        /// </summary>
        public IdNameTable()
        {
            Items = new List<IdNameTableItem>();
        }

        public IdNameTable(string tableName)
        {
            TableName = tableName;
            Items     = new List<IdNameTableItem>();
        }

        /// <summary>
        /// Items is set to the given list itself, so later changes to that list show up here;
        /// TableName stays null with this constructor.
        /// </summary>
        public IdNameTable(List<IdNameTableItem> itemList)
        {
            Items = itemList;
        }
    }

    /// <summary>
    ///     Represents tables with an id and a name column eg InstrumentKind, LotKind or Task
    /// </summary>
    public class IdNameTableItem
    {
        public int    Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Stays 0 unless the four-argument constructor sets it.
        /// </summary>
        public int FilterId { get; set; }
        public string ParentTable { get; set; }

        public IdNameTableItem() { }

        /// <summary>
        /// When parentTable is omitted it is null.
        /// </summary>
        public IdNameTableItem(int id, string name, string parentTable = null)
        {
            Id          = id;
            Name        = name;
            ParentTable = parentTable;
        }

        public IdNameTableItem(int id, string name, int filterId, string parentTable = null)
        {
            Id          = id;
            Name        = name;
            FilterId    = filterId;
            ParentTable = parentTable;
        }
    }
}
