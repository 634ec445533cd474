/*
 * Binary helpers for collections of serializable entities and for UTF-8 strings. Every collection
 * is written as an Int32 count followed by its elements, and dictionaries write each Int32 key
 * before its value. Readers must therefore call the matching Read methods in the same order the
 * Write methods were called. Readers create each entity with GetUninitializedObject and let its
 * GetData fill it. The container parameter only makes these extension methods; the
 * dictionary-of-lists helpers use it to reach the list helpers.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Collections.Generic;

namespace WelmeTor.Format.Formatter
{
    public static class SerializationExtension
    {
        #region WriteData
        /// <summary>
        /// Layout is the count, then each entity's own bytes with no separators. Two entities, for
        /// example, give a 4-byte count followed by both bodies. isPipe is passed on to each
        /// entity.
        /// </summary>
        public static void WriteEntitySetData<T>( this ISerializable container, List<T> entitySet, BinaryWriter writer, bool isPipe = false) where T : ISerializable
        {
            writer.Write(entitySet.Count);
            foreach (var entity in entitySet)
                entity.WriteData(writer, isPipe);
        }
        /// <summary>
        /// Same layout as a list, written in the queue's enumeration order, with each entity
        /// getting the default isPipe.
        /// </summary>
        public static void WriteQueueData<T>(this ISerializable container, Queue<T> entitySet, BinaryWriter writer) where T : ISerializable
        {
            writer.Write(entitySet.Count);
            foreach (var entity in entitySet)
                entity.WriteData(writer);
        }
        /// <summary>
        /// For each entry the Int32 key comes before the value's bytes. Entries follow the
        /// dictionary's enumeration order.
        /// </summary>
        public static void WriteEntityDictData<T>(this ISerializable container, Dictionary<int, T> entityDict, BinaryWriter writer) where T : ISerializable
        {
            writer.Write(entityDict.Count);
            foreach (var pair in entityDict)
            {
                writer.Write(pair.Key);
                pair.Value.WriteData(writer);
            }
        }
        /// <summary>
        /// Each value list is written with the list layout above, right after its key, without
        /// passing isPipe.
        /// </summary>
        public static void WriteEntityDictSetData<T>(this ISerializable container, Dictionary<int, List<T>> entityDictSet, BinaryWriter writer) where T : ISerializable
        {
            writer.Write(entityDictSet.Count);
            foreach (var pair in entityDictSet)
            {
                writer.Write(pair.Key);
                container.WriteEntitySetData(pair.Value, writer);
            }
        }

        /// <summary>
        /// Plain integers are written raw, 4 bytes each after the count, so [1, 2] takes 12 bytes.
        /// </summary>
        public static void WriteEntitySetData(this ISerializable container, List<int> entitySet, BinaryWriter writer)
        {
            writer.Write(entitySet.Count);
            foreach (var entity in entitySet)
                writer.Write(entity);
        }
        #endregion

        #region ReadData
        public static List<T> ReadEntitySetData<T>(this ISerializable container, BinaryReader reader, bool isPipe = false) where T : ISerializable
        {
            List<T> entitySet = new List<T>();
            // The count is not checked against the stream length. A negative count simply yields
            // an empty list.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                // No constructor runs here, so any field that GetData leaves alone stays zero or
                // null.
                T entity = (T)FormatterServices.GetUninitializedObject(typeof(T));
                entity.GetData(reader, isPipe);
                entitySet.Add(entity);
            }
            return entitySet;
        }
        public static Queue<T> ReadQueueData<T>(this ISerializable container, BinaryReader reader) where T : ISerializable
        {
            Queue<T> entitySet = new Queue<T>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                T entity = (T)FormatterServices.GetUninitializedObject(typeof(T));
                entity.GetData(reader);
                entitySet.Enqueue(entity);
            }
            return entitySet;
        }
        public static Dictionary<int, T> ReadEntityDictData<T>(this ISerializable container, BinaryReader reader) where T : ISerializable
        {
            Dictionary<int, T> entityDict = new Dictionary<int, T>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt32();
                T entity = (T)FormatterServices.GetUninitializedObject(typeof(T));
                entity.GetData(reader);
                // This is an indexer assignment, so a key repeated in the stream keeps the last
                // entity read.
                entityDict[key] = entity;
            }
            return entityDict;
        }

        public static Dictionary<int, List<T>> ReadEntityDictSetData<T>(this ISerializable container, BinaryReader reader) where T : ISerializable
        {
            Dictionary<int, List<T>> entityDictSet = new Dictionary<int, List<T>>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int key = reader.ReadInt32();
                // Reads the nested list without isPipe, matching WriteEntityDictSetData, which
                // writes it the same way.
                entityDictSet[key] = container.ReadEntitySetData<T>(reader);
            }
            return entityDictSet;
        }

        /// <summary>
        /// Reads the raw Int32 layout written by the List&lt;int&gt; overload of
        /// WriteEntitySetData.
        /// </summary>
        public static List<int> ReadEntitySetData(this ISerializable container, BinaryReader reader)
        {
            List<int> entitySet = new List<int>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int entity = reader.ReadInt32();
                entitySet.Add(entity);
            }
            return entitySet;
        }

        /// <summary>
        /// Reads one entity with no count prefix, for a value written by a single direct WriteData
        /// call.
        /// </summary>
        public static T ReadSerialzableData<T>(this ISerializable container, BinaryReader reader) where T : ISerializable
        {
            T entity = (T) FormatterServices.GetUninitializedObject(typeof(T));
            entity.GetData(reader);
            return entity;
        }
        #endregion

        public static void WriteUTF8String(this System.IO.BinaryWriter writer, string value)
        {
            // The prefix is the byte count, not the character count. "héllo" is five characters
            // but six bytes, so 6 is written. value must not be null, since GetBytes rejects it.
            byte[] stringBytes = System.Text.Encoding.UTF8.GetBytes(value);
            writer.Write(stringBytes.Length);
            writer.Write(stringBytes);
        }

        public static string ReadUTF8String(this System.IO.BinaryReader reader)
        {
            int stringLength = reader.ReadInt32();
            // ReadBytes returns fewer bytes when the stream ends early, so a truncated stream
            // yields a shorter string instead of an error.
            byte[] stringBytes = reader.ReadBytes(stringLength);
            return System.Text.Encoding.UTF8.GetString(stringBytes);
        }
    }
}
