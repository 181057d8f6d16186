/*
 * Describes one database object by name, owner and SqlObjectType, with TypeAlias derived from the
 * type. Assigning Type sets the alias, and GetTypeAlias gives the same mapping without an
 * instance.
 */
using System;

namespace DbControl.Model
{
    public class SqlObject
    {
        private SqlObjectType type;
        public string Name { get; set; }
        public string Owner { get; set; }
        public string TypeAlias { get; set; }

        public SqlObjectType Type
        {
            get { return type; }
            set
            {
                type = value;
                // Tables maps to "U", Procedures to "P" and Views to "V". Any other value leaves
                // TypeAlias as it was, unlike GetTypeAlias, which returns "".
                if (value.Equals(SqlObjectType.Tables)) TypeAlias = "U";
                if (value.Equals(SqlObjectType.Procedures)) TypeAlias = "P";
                if (value.Equals(SqlObjectType.Views)) TypeAlias = "V";
            }
        }

        /// <summary>
        /// Skips the Type setter, so TypeAlias stays null until Type is assigned.
        /// </summary>
        public SqlObject() { }

        public SqlObject(string name, string owner, SqlObjectType objectType)
        {
            Name = name;
            Owner = owner;
            Type = objectType;
        }

        public static string GetTypeAlias(SqlObjectType objectType)
        {
            string alias = "";
            if (objectType.Equals(SqlObjectType.Tables)) alias = "U";
            if (objectType.Equals(SqlObjectType.Procedures)) alias = "P";
            if (objectType.Equals(SqlObjectType.Views)) alias = "V";
            return alias;
        }
    }
}
