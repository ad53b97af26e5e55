using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Visualization
{
	/// <summary>A cell given by the indexes of its points.</summary>
	internal interface ICell
	{
		int[] PointIndexes { get; }
	}

	/// <summary>
	/// Payload writing and reading shared by the data types. A ReadData starts on its element and
	/// stops on that element's end, or on the element itself when it is empty (as ReadString does).
	/// </summary>
	internal static class DataIO
	{
		/// <summary>Writes an element holding the object's type, library and payload.</summary>
		public static void WriteObject(XmlTextWriter writer, string element, IDataObject data, params string[] attributes)
		{
			writer.WriteStartElement(element);
			for (int i = 0; i < attributes.Length; i += 2)
				writer.WriteAttributeString(attributes[i], attributes[i + 1]);
			writer.WriteAttributeString("type", data.GetType().FullName);
			writer.WriteAttributeString("lib", Globals.GetLibraryName(data.GetType()));
			data.WriteData(writer);
			writer.WriteEndElement();
		}

		/// <summary>Writes each value of a name-keyed dictionary as an element with a name attribute.</summary>
		public static void WriteObjects(XmlTextWriter writer, string element, IDictionary items)
		{
			foreach (DictionaryEntry item in items)
				WriteObject(writer, element, (IDataObject)item.Value, "name", (string)item.Key);
		}

		/// <summary>Reads an element written by WriteObject.</summary>
		public static IDataObject ReadObject(XmlTextReader reader)
		{
			Type type = FindType(reader.GetAttribute("lib"), reader.GetAttribute("type"));
			IDataObject data = (IDataObject)Activator.CreateInstance(type, true);
			data.ReadData(reader);
			return data;
		}

		public static Type FindType(string lib, string typeName)
		{
			Type type = Globals.FindType(new string[] { lib }, typeName);
			if (type == null || !typeof(IDataObject).IsAssignableFrom(type))
				throw new MveException((Type)null, "Data type " + typeName + " not found in library " + lib + ".");
			return type;
		}

		/// <summary>
		/// Calls read on each child element of the element the reader stands on and leaves the
		/// reader on that element's end.
		/// </summary>
		public static void ReadChildren(XmlTextReader reader, Action<XmlTextReader> read)
		{
			if (reader.IsEmptyElement)
				return;
			int depth = reader.Depth;
			while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
				if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth + 1)
					read(reader);
		}

		public static T Get<T>(Dictionary<string, T> items, string name) where T : class
		{
			T item;
			items.TryGetValue(name, out item);
			return item;
		}

		/// <summary>Prints why the source is inconsistent and returns false.</summary>
		public static bool Report(object source, string message)
		{
			Console.WriteLine(source.GetType().Name + ": " + message);
			return false;
		}

		public static string Join(int[] values)
		{
			return string.Join(" ", Array.ConvertAll(values, v => v.ToString(Globals.nfi)));
		}

		public static string Join(params double[] values)
		{
			return string.Join(" ", Array.ConvertAll(values, v => v.ToString("R", Globals.nfi)));
		}

		public static int[] Ints(string text)
		{
			return Array.ConvertAll(Split(text), s => int.Parse(s, Globals.nfi));
		}

		public static double[] Doubles(string text)
		{
			return Array.ConvertAll(Split(text), s => double.Parse(s, Globals.nfi));
		}

		private static string[] Split(string text)
		{
			return text.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
