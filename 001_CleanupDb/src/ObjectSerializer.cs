using System;
using System.IO;
using System.Xml.Serialization;

namespace CleanupDb
{
    /// <summary>
    /// Reads and writes a T as XML at the path held by the object. Every failure is swallowed, so
    /// callers never see an exception from here.
    /// </summary>
    public static class ObjectSerializer<T> where T : ISerializableObject, new()
    {
        /// <summary>
        ///   Generates full path and name of the file to use for serialization
        /// </summary>
        /// <param name="so"></param>
        /// <returns></returns>
        private static string getFilename(ISerializableObject so)
        {
            // Falls back to "<TypeName>.xml", relative to the working directory, when the object
            // has no InstancePath.
            String filename = "";
            Type type = typeof(T);
            if (type != null)
            {
                if (so.InstancePath != null)
                {
                    filename = so.InstancePath;
                }
                else
                {
                    filename = type.Name + ".xml";
                }
            }
            return filename;
        }

        public static void Serialize(ISerializableObject so)
        {
            string filename = getFilename(so);
            try
            {
                // The XML is written to memory first, so a serializer failure leaves an existing
                // file as it was.
                using (MemoryStream ms = new MemoryStream())
                {
                    try
                    {
                        XmlSerializer xs = new XmlSerializer(typeof(T));
                        xs.Serialize(ms, so);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    File.WriteAllBytes(filename, ms.ToArray());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Never throws for I/O or XML errors. A missing file creates and saves a fresh default T,
        /// while any other failure returns an unsaved default T.
        /// </summary>
        public static T Deserialize(ISerializableObject so)
        {
            string filename = getFilename(so);
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        XmlSerializer xs = new XmlSerializer(typeof(T));
                        // The returned object is a new instance, so the InstancePath set on the
                        // argument is not carried over; XmlIgnore keeps it null here.
                        T result = (T)xs.Deserialize(fs);
                        return result;
                    }
                    catch (Exception)
                    {
                        return DefaultInstance();
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // This writes a default file to disk as a side effect of a read.
                return CreateNewLog(filename);
            }
            catch (Exception)
            {
                return DefaultInstance();
            }
        }

        /// <summary>
        ///   Create and serializes a new T object
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static T CreateNewLog(string path)
        {
            T logging = new T();
            logging.InstancePath = path;
            Serialize(logging);

            return logging;
        }

        /// <summary>
        ///   Create a new T object with default settings.
        /// </summary>
        /// <returns></returns>
        private static T DefaultInstance()
        {
            T result = new T();
            return result;
        }
    }
}
