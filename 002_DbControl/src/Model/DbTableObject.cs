/*
 * Plain record of one table's name, owner and row count; the parameterless constructor leaves
 * these null and zero.
 */
namespace DbControl.Model
{
    public class DbTableObject
    {
        public string Name { get; set; }
        public string Owner { get; set; }
        public int Rows { get; set; }

        public DbTableObject() { }

        public DbTableObject(string name, string owner, int rows)
        {
            Name = name;
            Owner = owner;
            Rows = rows;
        }
    }
}
