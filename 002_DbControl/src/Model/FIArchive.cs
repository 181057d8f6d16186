/*
 * Describes a line's archive: a name, the line it belongs to, a folder path and the server that
 * holds it, mapped to XML attributes and a Location element. Setting Line rewrites Path, so each
 * constructor orders its assignments to decide which path survives.
 */
using System.Xml.Serialization;
using DbControl.Model;

namespace DbControl.Model
{
    public class FIArchive : ISerializableObject
    {

        [XmlAttribute("Line", DataType = "string")]
        private string line;

        [XmlIgnore]
        private string instancePath = LangResource.LangResource.FIArchives;
        [XmlIgnore]
        public string InstancePath { get { return instancePath; } set { instancePath = value; } }

        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }

        [XmlAttribute("Line", DataType = "string")]
        public string Line
        {
            get { return line; }
            set {
                // Assigning the same value returns early, so Path keeps any value set since; a new
                // value such as "L1" resets Path to Archives\L1\.
                if (value == line)
                    return;
                line = value;
                //Updates the path with the line.
                Path = @"Archives\" + line + @"\";

            }
        }

        [XmlElement]
        public FIServer Location { get; set; }
        [XmlAttribute("Path", DataType = "string")]
        public string Path { get; set; }



        //Constructors

        public FIArchive()
        {
            Path = @"D:\Archives\QuavoriaData\";
            Location = new FIServer();
        }

        public FIArchive(string line, FIServer location)
        {
            this.Name = line;
            this.Line = line;

            // This runs after the Line setter, so this absolute path replaces the relative one the
            // setter just built.
            this.Path = @"D:\Archives\" + line + @"\";
            this.Location = location;

        }

        public FIArchive(string name, string line, string path, FIServer location)
        {
            this.Name = name;
            this.Line = line;
            this.Location = location;
            this.Path = path;
        }

   

        public void UpdateInstancePath()
        {
            InstancePath = LangResource.LangResource.FIArchives;
        }

    }
}
