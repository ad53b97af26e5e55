using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace Jaldefen.Mve.Core
{
	/// <summary>
	/// Base of the reference-type data objects. It keeps the names of the libraries the object
	/// needs and makes deep copies through the object's own WriteData and ReadData.
	/// </summary>
	public abstract class DataObject : IDataObject
	{
		private ArrayList libNames = new ArrayList();

		/// <summary>Adds a library name (without ".dll") to LibNames.</summary>
		public void AddLibName(string libName)
		{
			if (!libNames.Contains(libName))
				libNames.Add(libName);
		}

		/// <summary>The object's own library followed by the added ones.</summary>
		[System.ComponentModel.Browsable(false)]
		public virtual string[] LibNames
		{
			get
			{
				ArrayList names = new ArrayList();
				names.Add(Globals.GetLibraryName(GetType()));
				foreach (string name in libNames)
					if (!names.Contains(name))
						names.Add(name);
				return (string[])names.ToArray(typeof(string));
			}
		}

		public abstract void ReadData(XmlTextReader reader);
		public abstract void WriteData(XmlTextWriter writer);
		public abstract bool CheckConsistence();

		/// <summary>A new object of the same runtime type, read back from this one's data.</summary>
		public virtual IDataObject DeepCopy()
		{
			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);
			writer.WriteStartElement("data");
			WriteData(writer);
			writer.WriteEndElement();
			writer.Flush();

			XmlTextReader reader = new XmlTextReader(new StringReader(text.ToString()));
			reader.MoveToContent();
			DataObject copy = (DataObject)Activator.CreateInstance(GetType(), true);
			foreach (string name in libNames)
				copy.AddLibName(name);
			copy.ReadData(reader);
			return copy;
		}
	}
}
