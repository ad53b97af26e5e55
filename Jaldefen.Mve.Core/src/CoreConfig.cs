using System;
using System.Xml;

namespace Jaldefen.Mve.Core
{
	/// <summary>Settings of the Core: the module library paths.</summary>
	public class CoreConfig : AbstractConfig
	{
		internal const string LIB_PATHS = "lib-paths";

		protected override XmlNode MakeXmlSchema()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(
				"<configSections>" +
				"<section name='lib-paths' type='Jaldefen.Mve.Core.ListOfUniqueItemsHandler, MveCore' />" +
				"</configSections>");
			return doc.DocumentElement;
		}

		/// <summary>The stored module library folders, null when none are stored; read through Globals.LibPaths.</summary>
		public string[] LibPaths
		{
			get { return GetItems(LIB_PATHS); }
			set
			{
				SetItems(LIB_PATHS, value);
				// null makes Globals take its default
				Globals.LibPaths = value != null && value.Length > 0 ? GetItems(LIB_PATHS) : null;
			}
		}
	}
}
