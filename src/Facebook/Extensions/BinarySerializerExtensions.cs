using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace Facebook.Extensions
{
	/// <summary>
	/// A collection of helper methods for writing to and reading from a BinaryWriter and BinaryReader.
	/// </summary>
	public static class BinarySerializerExtensions
	{
		/// <summary>
		/// Writes a list of serializable objects to the given BinaryWriter.
		/// </summary>
		/// <typeparam name="T">Should implement IBinarySerializable.</typeparam>
		/// <param name="writer">Target BinaryWriter</param>
		/// <param name="list">List of serializable objects</param>
		public static void WriteList<T>(this BinaryWriter writer, List<T> list) where T : IBinarySerializable
		{
			if (list != null)
			{
				writer.Write(list.Count);
				foreach (var item in list)
				{
					item.Write(writer);
				}
			}
			else
			{
				writer.Write(0);
			}
		}

		/// <summary>
		/// Writes an IEnumerable of serializable objects to the given BinaeryWriter.
		/// </summary>
		/// <typeparam name="T">Should implement IBinarySerializable.</typeparam>
		/// <param name="writer">Target BinaryWriter</param>
		/// <param name="list">Collection of serializable objects</param>
		public static void WriteEnumerable<T>(this BinaryWriter writer, IEnumerable<T> list) where T : IBinarySerializable
		{
			if (list != null)
			{
				writer.Write(list.Count());
				foreach (var item in list)
				{
					item.Write(writer);
				}
			}
			else
			{
				writer.Write(0);
			}
		}

		/// <summary>
		/// Writes a list of strings to a binaryWriter.
		/// </summary>
		/// <param name="writer">Target binaryWriter.</param>
		/// <param name="list">List of strings to write.</param>
		public static void WriteList(this BinaryWriter writer, List<string> list)
		{
			if (list != null)
			{
				writer.Write(list.Count);
				foreach (var item in list)
				{
					writer.Write(item);
				}
			}
			else
			{
				writer.Write(0);
			}
		}

		/// <summary>
		/// Writes a dictionary of key value string pairs to a BinaryWriter.
		/// </summary>
		/// <param name="writer">Target BinaryWriter.</param>
		/// <param name="dictionary">Dictionary of key value pairs we need to write.</param>
		public static void WriteStringDictionary(this BinaryWriter writer, Dictionary<string, string> dictionary)
		{
			if (dictionary != null)
			{
				writer.Write(dictionary.Count);
				foreach (var pair in dictionary)
				{
					Write(writer, pair);
				}
			}
			else
			{
				writer.Write(0);
			}
		}

		/// <summary>
		/// Serializable objects are reference types and so they can be null and serializable value types (i.e. DateTime) cannot.
		/// For this reason it is preferred to use this custome methods to write serializable objects that you know may be null.
		/// </summary>
		/// <typeparam name="T">Should implement IBinarySerializable.</typeparam>
		/// <param name="writer"></param>
		/// <param name="value"></param>
		public static void Write<T>(this BinaryWriter writer, T value) where T : IBinarySerializable
		{
			if (value != null)
			{
				writer.Write(true);
				value.Write(writer);
			}
			else
			{
				writer.Write(false);
			}
		}

		/// <summary>
		/// This method is to assist with writing datetime objects.
		/// </summary>
		/// <param name="writer">BinaryWritier target.</param>
		/// <param name="value"></param>
		public static void Write(this BinaryWriter writer, DateTime value)
		{
			writer.Write(value.Ticks);
		}

		/// <summary>
		/// Sets null strings to empty and then writes the string as normal.
		/// </summary>
		/// <param name="writer">The target BinaryWriter.</param>
		/// <param name="value">The string we need to write.</param>
		public static void WriteSafeString(this BinaryWriter writer, string value)
		{
			writer.Write((value == null ? string.Empty : value));
		}

		/// <summary>
		/// Serializable objects are reference types and so they can be null and serializable value types (i.e. DateTime) cannot.
		/// For this reason it is preferred to use this custome methods to write serializable objects that you know may be null.
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="uri"></param>
		public static void Write(this BinaryWriter writer, Uri uri)
		{
			if (uri != null)
			{
				writer.Write(true);
				writer.Write(uri.OriginalString);
			}
			else
			{
				writer.Write(false);
			}
		}

		/// <summary>
		/// Writes a key value pair to the given binary writer.
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="kvp"></param>
		public static void Write(this BinaryWriter writer, KeyValuePair<string, string> kvp)
		{
			WriteSafeString(writer, kvp.Key);
			WriteSafeString(writer, kvp.Value);
		}

		/// <summary>
		/// Read an IBinarySerializable object from the given BinaryReader.
		/// </summary>
		/// <typeparam name="T">Should implement IBinarySerializable and have a default constructor.</typeparam>
		/// <param name="reader"></param>
		/// <returns>The object read.</returns>
		public static T ReadGeneric<T>(this BinaryReader reader) where T : IBinarySerializable, new()
		{
			bool hasValue = reader.ReadBoolean();
			if (hasValue)
			{
				var value = new T();
				value.Read(reader);
				return value;
			}
			else
			{
				return default(T);
			}
		}

		/// <summary>
		/// Read a basic a List of strings from a BinaryReader.
		/// </summary>
		/// <param name="reader">The target BinaryReader.</param>
		/// <returns>The list of strings we read.</returns>
		public static List<string> ReadList(this BinaryReader reader)
		{
			int len = reader.ReadInt32();

			if (len > 0)
			{
				var list = new List<string>();
				for (int i = 0; i < len; i++)
				{
					list.Add(reader.ReadString());
				}

				return list;
			}
			else
			{
				return new List<string>();
			}
		}

		/// <summary>
		/// Read a list of serializable objects from a BinaryReader.
		/// </summary>
		/// <typeparam name="T">The type we should read.</typeparam>
		/// <param name="reader">The target BinaryReader.</param>
		/// <returns>The list of objects we read.</returns>
		public static List<T> ReadList<T>(this BinaryReader reader) where T : IBinarySerializable, new()
		{
			int len = reader.ReadInt32();
			if (len > 0)
			{
				var list = new List<T>();
				for (int i = 0; i < len; i++)
				{
					var temp = new T();
					temp.Read(reader);
					list.Add(temp);
				}

				return list;
			}
			else
			{
				return new List<T>();
			}
		}

		public static Dictionary<string, string> ReadStringDictionary(this BinaryReader reader)
		{
			int count = reader.ReadInt32();
			if (count > 0)
			{
				var dictionary = new Dictionary<string, string>();
				for (int i = 0; i < count; i++)
				{
					var kvp = ReadKeyValuePair(reader);
					dictionary.Add(kvp.Key, kvp.Value);
				}

				return dictionary;
			}

			return new Dictionary<string, string>();
		}

		/// <summary>
		/// Read the non optional serializable DateTime from the binaryReader.
		/// </summary>
		/// <param name="reader">The target BinaryReader.</param>
		/// <returns>The object read.</returns>
		public static DateTime ReadDateTime(this BinaryReader reader)
		{
			var ticks = reader.ReadInt64();
			return new DateTime(ticks);
		}

		/// <summary>
		/// Read the Uri from the BinaryReader.
		/// </summary>
		/// <param name="reader">The target BinaryReader.</param>
		/// <returns></returns>
		public static Uri ReadUri(this BinaryReader reader)
		{
			bool hasValue = reader.ReadBoolean();
			if (hasValue)
			{
				var str = reader.ReadString();
				return new Uri(str, UriKind.RelativeOrAbsolute);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Reads a KeyValyePair from the BinaryReader.
		/// </summary>
		/// <param name="reader">The BinaryReader to read from.</param>
		/// <returns>The KeyValuePair we just read.</returns>
		public static KeyValuePair<string, string> ReadKeyValuePair(this BinaryReader reader)
		{
			return new KeyValuePair<string, string>(reader.ReadString(), reader.ReadString());
		}
	}
}
