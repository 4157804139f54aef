/*
 * Turns an object graph into a Base64 string with BinaryFormatter and back again. Load expects a
 * string made by Save and returns an object that the caller must cast.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace PowerLanguage
{
    public static class SerializeUtils
    {
        /// <summary>
        /// The object and everything it references must be serializable, or Serialize throws.
        /// </summary>
        public static string Save(object _obj)
        {
            MemoryStream tmpStream = new MemoryStream();
            new BinaryFormatter().Serialize(tmpStream, _obj);
            return Convert.ToBase64String(tmpStream.ToArray());
        }

        public static object Load(string _data)
        {
            MemoryStream tmpStream = new MemoryStream(Convert.FromBase64String(_data));
            return new BinaryFormatter().Deserialize(tmpStream);
        }
    }
}
