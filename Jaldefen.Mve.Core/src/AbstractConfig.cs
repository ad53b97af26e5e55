using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Xml;

namespace Jaldefen.Mve.Core
{
	/// <summary>
	/// Settings kept in one XML file of the user, shared by every config class. Each section is
	/// parsed and written by the handler that MakeXmlSchema names for it; every Set is written to
	/// the file at once, over the sections the file holds then. A missing or unreadable file
	/// means defaults.
	/// </summary>
	public abstract class AbstractConfig
	{
		private XmlDocument doc;
		private Hashtable handlers;

		/// <summary>Runs Init, then Load.</summary>
		protected AbstractConfig()
		{
			Init();
			Load();
		}

		/// <summary>The config file: MVE_CONFIG, else Jaldefen/Mve/config.xml in the user's application data.</summary>
		internal static string FileName
		{
			get
			{
				string file = Environment.GetEnvironmentVariable("MVE_CONFIG");
				if (file == null || file == "")
					file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jaldefen", "Mve", "config.xml");
				return file;
			}
		}

		/// <summary>Creates what Load needs.</summary>
		protected virtual void Init()
		{
		}

		/// <summary>Reads the config file and the section handlers.</summary>
		protected virtual void Load()
		{
			handlers = new Hashtable();
			foreach (XmlNode node in MakeXmlSchema().SelectNodes("section"))
			{
				Type type = Type.GetType(node.Attributes["type"].Value, true);
				handlers[node.Attributes["name"].Value] = Activator.CreateInstance(type);
			}
			ReadFile();
		}

		/// <summary>A &lt;configSections&gt; node of &lt;section name='..' type='handler, assembly'/&gt;.</summary>
		protected abstract XmlNode MakeXmlSchema();

		/// <summary>The items of a section, null when it is absent.</summary>
		public string[] GetItems(string section)
		{
			XmlElement node = doc.DocumentElement[section];
			return node == null ? null : (string[])Handler(section).Create(null, null, node);
		}

		/// <summary>Stores the items of a section; null removes it.</summary>
		public void SetItems(string section, string[] values)
		{
			ListOfItemsHandler handler = (ListOfItemsHandler)Handler(section);
			ReadFile();
			XmlElement node = NewSection(section, values == null);
			if (node != null)
				handler.Write(node, values);
			WriteFile();
		}

		/// <summary>The key/value items of a section, null when it is absent.</summary>
		public Hashtable GetNamedItems(string section)
		{
			XmlElement node = doc.DocumentElement[section];
			return node == null ? null : (Hashtable)Handler(section).Create(null, null, node);
		}

		/// <summary>Stores key/value items into a section, keeping its other keys.</summary>
		public void SetNamedItems(string section, string[] keys, string[] values)
		{
			ListOfNamedItemsHandler handler = (ListOfNamedItemsHandler)Handler(section);
			ReadFile();
			Hashtable items = GetNamedItems(section);
			if (items == null)
				items = new Hashtable();
			for (int i = 0; i < keys.Length; i++)
				items[keys[i]] = values[i];
			handler.Write(NewSection(section, false), items);
			WriteFile();
		}

		private IConfigurationSectionHandler Handler(string section)
		{
			IConfigurationSectionHandler handler = (IConfigurationSectionHandler)handlers[section];
			if (handler == null)
				throw new ArgumentException("No config section " + section + ".");
			return handler;
		}

		// Reads the file again before each write, so that the sections other config objects wrote
		// since are kept.
		private void ReadFile()
		{
			doc = new XmlDocument();
			try
			{
				doc.Load(FileName);
			}
			catch (Exception)
			{
				doc = new XmlDocument();
			}
			if (doc.DocumentElement == null)
				doc.AppendChild(doc.CreateElement("configuration"));
		}

		// Replaces the section by an empty one, or drops it when remove is set.
		private XmlElement NewSection(string section, bool remove)
		{
			XmlElement old = doc.DocumentElement[section];
			if (old != null)
				doc.DocumentElement.RemoveChild(old);
			if (remove)
				return null;
			return (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement(section));
		}

		private void WriteFile()
		{
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
				doc.Save(FileName);
			}
			catch (IOException)
			{
				// a file that cannot be written keeps the settings for this run only
			}
			catch (UnauthorizedAccessException)
			{
			}
		}
	}
}
