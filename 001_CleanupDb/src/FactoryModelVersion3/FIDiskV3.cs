/*
 * Holds a disk's name, type and sizes. The three-argument constructor derives UsedSpace from the
 * other two, so size 500 with 120 free gives 380.
 */
namespace CleanupDb.FactoryModelVersion3
{
    public class FIDiskV3
    {
        #region properties
        public string Name { get; set; }

        public string DiskType { get; set; }

        public ulong Size { get; set; }

        public ulong FreeSpace { get; set; }

        public ulong UsedSpace { get; set; }
        #endregion

        #region constructor / destructor
        public FIDiskV3() { }

        /// <summary>
        /// freeSpace must not exceed size, or the unsigned subtraction wraps in an unchecked
        /// context.
        /// </summary>
        public FIDiskV3(string name, ulong size, ulong freeSpace)
        {
            Name = name;
            Size = size;
            FreeSpace = freeSpace;
            UsedSpace = (size - freeSpace);
        }
        #endregion
    }
}
