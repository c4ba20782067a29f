/*
 * Writes and reads one object of type T with BinaryFormatter, either to a file or to a stream. The
 * file overloads open the file and pass it to the stream overloads, which leave the stream open
 * and owned by the caller.
 */
using System.IO;

namespace Alnovo.Common
{
    public class CSerializer<T> where T : class
    {
        public static void Serialize(string file_name, T t)
        {
            // FileMode.Create replaces any existing file, and the using block closes it even if
            // serialization throws.
            using (Stream s = File.Open(file_name, FileMode.Create))
            {
                CSerializer<T>.Serialize(s, t);
            }
        }

        public static void Serialize(Stream s, T t)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter
                = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            formatter.Serialize(s, t);
        }

        public static T Deserialize(string file_name)
        {
            using (Stream s = File.Open(file_name, FileMode.Open))
            {
                return CSerializer<T>.Deserialize(s);
            }
        }

        public static T Deserialize(Stream s)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter
                = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // The as cast yields null instead of throwing when the stored object is not a T.
            T t = formatter.Deserialize(s) as T;
            return t;
        }
    }
}
