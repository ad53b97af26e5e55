using System;
using System.Collections;
using System.Configuration;
using System.Xml;

namespace Jaldefen.Mve.Core
{
	/// <summary>A config section holding a list of strings, &lt;item&gt;text&lt;/item&gt;.</summary>
	public class ListOfItemsHandler : IConfigurationSectionHandler
	{
		/// <summary>The section's items as string[].</summary>
		public object Create(object parent, object configContext, XmlNode section)
		{
			ArrayList items = new ArrayList();
			foreach (XmlNode node in section.SelectNodes("item"))
				items.Add(node.InnerText);
			return Filter((string[])items.ToArray(typeof(string)));
		}

		/// <summary>Writes the items into the section.</summary>
		public void Write(XmlElement section, string[] items)
		{
			foreach (string item in Filter(items))
				section.AppendChild(section.OwnerDocument.CreateElement("item")).InnerText = item;
		}

		protected virtual string[] Filter(string[] items)
		{
			return items;
		}
	}

	/// <summary>A list of strings without repeats: the first of equal items is kept.</summary>
	public class ListOfUniqueItemsHandler : ListOfItemsHandler
	{
		protected override string[] Filter(string[] items)
		{
			ArrayList unique = new ArrayList();
			foreach (string item in items)
				if (!unique.Contains(item))
					unique.Add(item);
			return (string[])unique.ToArray(typeof(string));
		}
	}

	/// <summary>A config section of key/value strings, &lt;item key='..' value='..'/&gt;.</summary>
	public class ListOfNamedItemsHandler : IConfigurationSectionHandler
	{
		/// <summary>The section's items as a Hashtable.</summary>
		public object Create(object parent, object configContext, XmlNode section)
		{
			Hashtable items = new Hashtable();
			foreach (XmlElement node in section.SelectNodes("item"))
				items[node.GetAttribute("key")] = node.GetAttribute("value");
			return items;
		}

		/// <summary>Writes the items into the section.</summary>
		public void Write(XmlElement section, Hashtable items)
		{
			foreach (DictionaryEntry entry in items)
			{
				XmlElement node = (XmlElement)section.AppendChild(section.OwnerDocument.CreateElement("item"));
				node.SetAttribute("key", (string)entry.Key);
				node.SetAttribute("value", (string)entry.Value);
			}
		}
	}
}
