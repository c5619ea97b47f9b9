using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace SymeVan.Core.Utility.Serialization
{
    /// <summary>
    /// Extension methods to help the developer deal with Json
    /// For example DeSerializing json data into objects
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Serialize and object (into json) by using the [DataContract] attributes on the object
        /// </summary>        
        /// <param name="obj">Any object marked with the DataContract attribute</param>
        /// <returns>Returns a json string version of the object</returns>
        public static string Serialize<T>(this T obj)
        {
            using (var memoryStream = new MemoryStream())
            {
                // The runtime type is used, not T, so members of a derived type are written too; a
                // null obj throws here.
                var serializer = new DataContractJsonSerializer(obj.GetType());
                serializer.WriteObject(memoryStream, obj);
                // ToArray copies only the bytes written, so unused buffer space never reaches the
                // string.
                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Called on a Type value; the result is object and the caller casts it to that type.
        /// </summary>
        public static object GetObject(this Type obj, string json)
        {            
            var serializer = new DataContractJsonSerializer(obj);
            var buffer = Encoding.UTF8.GetBytes(json);
            return serializer.ReadObject(new MemoryStream(buffer, 0, buffer.Length));
        }


        public static T DeSerialize<T>(this string str)
        {
            // A null string throws before any parsing.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(str.ToCharArray())))
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                return (T)serializer.ReadObject(stream);
            }
                     
        }


    }
}
