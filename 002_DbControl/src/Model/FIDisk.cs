/*
 * Holds one logical disk's name, type and byte counts.
 */
using System;

namespace DbControl.Model
{
    public class FIDisk
    {

        public String Name { get; set; }
        public String DiskType { get; set; }
        public UInt64 Size { get; set; }
        public UInt64 FreeSpace { get; set; }
        public UInt64 UsedSpace { get; set; }

        public FIDisk()
        { }

        public FIDisk(string name, ulong size, ulong freeSpace)
        {
            this.Name = name;
            this.Size = size;
            this.FreeSpace = freeSpace;
            // The used space is derived rather than read: size 500 and free 200 give 300 used.
            // DiskType is left unset here.
            this.UsedSpace = size - freeSpace;
        }
    }

}
