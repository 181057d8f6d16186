/*
 * Keeps an in-memory list of timestamped log entries and saves or loads it, or another
 * serializable object, as XML. InfoItem raises PropertyChanged from each setter, and InfoLog adds
 * items to an ObservableCollection, so bound views update as entries arrive. ObjectSerializer<T>
 * takes the file name from InstancePath or the type name and reads or writes through an
 * XmlSerializer. On any failure it shows a message through UiMessage and returns a result instead
 * of throwing.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using DbControl.LangResource;

namespace DbControl.Model
{
    public class InfoItem : System.ComponentModel.INotifyPropertyChanged
    {
        // Declare the event 
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        // Create the OnPropertyChanged method to raise the event 
        protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Called by every setter, even when the value is unchanged; does nothing while no
            // handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        private int id;
        /// <summary>
        /// XmlAttribute makes each property an attribute of the LogItem element instead of a child
        /// element.
        /// </summary>
        [XmlAttribute]
        public int Id 
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Id"));
            }
        }

        private System.DateTime date;
        [XmlAttribute]
        public System.DateTime Date
        {
            get
            {
                return this.date;
            }
            set
            {
                this.date = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Date"));
            }
        }

        private string info;
        [XmlAttribute]
        public string Info
         {
            get
            {
                return this.info;
            }
            set
            {
                this.info = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Info"));
            }
        }

        private string script;
        [XmlAttribute]
        public string Script
         {
            get
            {
                return this.script;
            }
            set
            {
                this.script = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Script"));
            }
        }

        private string type;
        [XmlAttribute]
        public string Type
         {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Type"));
            }
        }
        
    }

    public class InfoLog : ISerializableObject
    {
        /// <summary>
        /// Serialized as one element holding a LogItem element for each entry.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("LogItem")]
        public ObservableCollection<InfoItem> Log;

        /// <summary>
        /// The list exists from construction, so PrintToLog can add to it directly, and
        /// XmlSerializer adds loaded items to this same list.
        /// </summary>
        public InfoLog()
        {
            Log = new ObservableCollection<InfoItem>();
        }

        /// <summary>
        /// XML InstancePath.
        /// </summary>
        public string InstancePath { get; set; }

        /// <summary>
        /// Creates new info log entry.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="type"></param>
        public void PrintToLog(string message, UiMessage.eType type)
        {
            InfoItem item = new InfoItem();
            // Local time of the call.
            item.Date = System.DateTime.Now;
            // The Id is one more than the current count, e.g. the third entry added to a list of
            // two gets 3.
            item.Id = Log.Count + 1;
            item.Info = message;
            // Stored as the enum member's name, not its number.
            item.Type = type.ToString();
            Log.Add(item);
        }

        /// <summary>
        /// Creates new info log entry.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="script"></param>
        /// <param name="type"></param>
        public void PrintToLog(string message, string script, UiResult.eType type)
        {
            // Same as the overload above, but it also records the script and takes its type from
            // UiResult.eType.
            InfoItem item = new InfoItem();
            item.Date = System.DateTime.Now;
            item.Id = Log.Count + 1;
            item.Info = message;
            item.Script = script;
            item.Type = type.ToString();
            Log.Add(item);
        }

        /// <summary>
        /// Save class
        /// </summary>
        public void SaveToXML()
        {
            // The bool result is dropped; the serializer has already shown any failure to the
            // user.
            ObjectSerializer<InfoLog>.Serialize(this);
        }

        /// <summary>
        /// Load class
        /// </summary>
        /// <returns></returns>
        public InfoLog RestoreFromXML()
        {
            // Returns a new object read from the file and leaves this instance unchanged, so
            // callers must use the returned log.
            return ObjectSerializer<InfoLog>.Deserialize(this);
        }
    }

    /// <summary>
    /// Shared XML load and save for any type that has InstancePath and a parameterless constructor.
    /// </summary>
    public static class ObjectSerializer<T> where T : ISerializableObject, new()
    {
        private static string getFilename(ISerializableObject so)
        {
            string filename = "";
            System.Type type = typeof(T);

            if (type != null)
            {
                if (so.InstancePath != null)
                {
                    filename = so.InstancePath;
                }
                else
                {
                    // Without a path, the type name is used relative to the current directory,
                    // e.g. InfoLog.xml.
                    filename = type.Name + ".xml";
                }
            }

            return filename;
        }

        /// <summary>
        /// Returns true once the file is written, or false after showing an error.
        /// </summary>
        public static bool Serialize(ISerializableObject so)
        {
            string filename = getFilename(so);

            try
            {
                // The XML is written to memory first, so a serializer failure leaves an existing
                // file as it was.
                using (System.IO.MemoryStream fs = new System.IO.MemoryStream())
                {
                    // Inner catch reports serializer errors; the outer one reports failures to
                    // write the file. Either returns false.
                    try
                    {
                        System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(T));

                        xs.Serialize(fs, so);
                    }
                    catch (System.Exception e)
                    {
                        // Error
                        string text = filename + " " + LangResource.LangResource.ObjSerFail + LangResource.LangResource.AppMsgDetails;
                        UiMessage.Display(text, e.Message, UiMessage.eType.Error);
                        return false;
                    }
                    System.IO.File.WriteAllBytes(filename, fs.ToArray());
                }
            }
            catch (System.Exception e)
            {
                string text = filename + " " + LangResource.LangResource.ObjSerFileFail + LangResource.LangResource.AppMsgDetails;
                UiMessage.Display(text, e.Message, UiMessage.eType.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every failure path returns a new T that carries the looked-up path, instead of throwing.
        /// </summary>
        public static T Deserialize(ISerializableObject so)
        {
            string filename = getFilename(so);

            try
            {
                // A missing file throws FileNotFoundException. A missing folder throws a different
                // IO exception and goes to the general catch instead.
                using (System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    try
                    {
                        System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(T));

                        return (T)xs.Deserialize(fs);
                    }
                    catch (System.Exception e)
                    {
                        //Error
                        string text = filename + " " + LangResource.LangResource.ObjDeSerFail + LangResource.LangResource.AppMsgDetails;
                        UiMessage.Display(text, e.Message, UiMessage.eType.Error);

                        // Bad XML yields an unsaved default object, so the unreadable file stays
                        // on disk until that object is saved.
                        return DefaultInstance(filename);
                    }
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                string text = filename + " " + LangResource.LangResource.ObjDeSerFailCreate;
                UiMessage.Display(text, "", UiMessage.eType.Info);

                // A missing file is created at once from a new default object, so the next load
                // finds it.
                return CreateNewLog(filename);
            }
            catch (System.Exception e)
            {
                string text = filename + " " + LangResource.LangResource.ObjDeSerFileFail + LangResource.LangResource.AppMsgDetails;
                UiMessage.Display(text, e.Message, UiMessage.eType.Error);

                return DefaultInstance(filename);
            }
        }

        /// <summary>
        /// Used for any T, not only logs. The new object is written at once and returned even if
        /// that write fails.
        /// </summary>
        private static T CreateNewLog(string path)
        {
            T newItem = new T();
            newItem.InstancePath = path;
            Serialize(newItem);
            return newItem;
        }

        /// <summary>
        /// Fallback object keeps the path it was looked up under, so saving it replaces the file
        /// that could not be read.
        /// </summary>
        private static T DefaultInstance(string path)
        {
            T newItem = new T();
            newItem.InstancePath = path;
            return newItem;
        }
    }
}
