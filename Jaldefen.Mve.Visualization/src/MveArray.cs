using System;
using System.Collections;
using System.Xml;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Visualization
{
	/// <summary>
	/// N-dimensional array of data objects of one type. Each element is written by its own
	/// WriteData; the element type is recorded by its full name and library.
	/// </summary>
	[DataObject("N-dimensional array of data objects of one type.")]
	public class MveArray : DataObject
	{
		private Type elementType;
		private int[] lengths;
		/// <summary>The elements, the last index running fastest.</summary>
		protected Array values;

		protected MveArray()
		{
		}

		public MveArray(Type elementType, params int[] lengths)
		{
			Init(elementType, (int[])lengths.Clone());
		}

		private void Init(Type elementType, int[] lengths)
		{
			this.elementType = elementType;
			this.lengths = lengths;
			int count = 1;
			foreach (int length in lengths)
				count *= length;
			values = Array.CreateInstance(elementType, count);
		}

		/// <summary>Element counts per axis.</summary>
		public int[] Lengths
		{
			get { return lengths; }
		}

		internal int Count
		{
			get { return values.Length; }
		}

		public IDataObject this[params int[] index]
		{
			get { return (IDataObject)values.GetValue(Offset(index)); }
			set { values.SetValue(value, Offset(index)); }
		}

		private int Offset(int[] index)
		{
			if (index.Length != lengths.Length)
				throw new IndexOutOfRangeException(GetType().FullName + ": " + lengths.Length + " indexes expected.");
			int offset = 0;
			for (int i = 0; i < index.Length; i++)
			{
				if (index[i] < 0 || index[i] >= lengths[i])
					throw new IndexOutOfRangeException(GetType().FullName + ": Index out of range.");
				offset = offset * lengths[i] + index[i];
			}
			return offset;
		}

		public override void WriteData(XmlTextWriter writer)
		{
			writer.WriteAttributeString("elementType", elementType.FullName);
			writer.WriteAttributeString("elementLib", Globals.GetLibraryName(elementType));
			writer.WriteAttributeString("lengths", DataIO.Join(lengths));
			foreach (IDataObject element in values)
			{
				// "n" stands for a missing element
				writer.WriteStartElement(element == null ? "n" : "e");
				if (element != null)
					element.WriteData(writer);
				writer.WriteEndElement();
			}
		}

		public override void ReadData(XmlTextReader reader)
		{
			Type type = DataIO.FindType(reader.GetAttribute("elementLib"), reader.GetAttribute("elementType"));
			Init(type, DataIO.Ints(reader.GetAttribute("lengths")));
			// SetValue copies a struct into the array, so one box serves all struct elements
			IDataObject box = type.IsValueType ? (IDataObject)Activator.CreateInstance(type) : null;
			int i = 0;
			DataIO.ReadChildren(reader, r =>
			{
				if (r.Name == "e")
				{
					IDataObject element = box ?? (IDataObject)Activator.CreateInstance(type, true);
					element.ReadData(r);
					values.SetValue(element, i);
				}
				i++;
			});
		}

		/// <summary>Every element is present and consistent.</summary>
		public override bool CheckConsistence()
		{
			for (int i = 0; i < values.Length; i++)
			{
				IDataObject element = (IDataObject)values.GetValue(i);
				if (element == null)
					return DataIO.Report(this, "element " + i + " is missing.");
				if (!element.CheckConsistence())
					return DataIO.Report(this, "element " + i + " is inconsistent.");
			}
			return true;
		}
	}

	/// <summary>Array of data objects of one type that can be made from an ArrayList and enumerated.</summary>
	[DataObject("Array of data objects of one type.")]
	public class UniformDataArray : MveArray, IEnumerable
	{
		protected UniformDataArray()
		{
		}

		public UniformDataArray(Type elementType, params int[] lengths)
			: base(elementType, lengths)
		{
		}

		/// <summary>A one-dimensional array holding the items.</summary>
		public static UniformDataArray FromArrayList(Type elementType, ArrayList items)
		{
			UniformDataArray array = new UniformDataArray(elementType, items.Count);
			items.CopyTo(array.values);
			return array;
		}

		public IEnumerator GetEnumerator()
		{
			return values.GetEnumerator();
		}
	}
}
