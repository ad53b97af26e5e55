/*
 * Declares the attributes that describe data types, module ports and modules, plus static lookups
 * that read them from a type by reflection. The port and module lookups return null or an empty
 * string when the attribute is absent. GetIcon falls back to a generated icon shared by all
 * callers.
 */
using System;
using System.Drawing;
using System.IO;

namespace Jaldefen.Mve.Core
{
	/// <summary>Describes a data type.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
	public class DataObjectAttribute : Attribute
	{
		private string description;
		public DataObjectAttribute(string description)
		{
			this.description = description;
		}
		public string Description { get { return description; } }
	}

	/// <summary>Describes one port of a module.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class PortInfoAttribute : Attribute
	{
		private string portName, description;
		public PortInfoAttribute(string portName, string description)
		{
			this.portName = portName;
			this.description = description;
		}
		public string PortName { get { return portName; } }
		public string Description { get { return description; } }

		/// <summary>The description given to the named port of the type, or null.</summary>
		public static string GetDescription(Type type, string portName)
		{
			// Inherited attributes count too; several attributes may name ports of one class, and
			// the first one whose name matches exactly wins.
			foreach (PortInfoAttribute info in type.GetCustomAttributes(typeof(PortInfoAttribute), true))
				if (info.PortName == portName)
					return info.Description;
			return null;
		}
	}

	/// <summary>Author, description, date, icon and category of a module.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ModuleInfoAttribute : Attribute
	{
		/// <summary>
		/// Built on first need in GetIcon, then handed to every caller whose module has no icon of
		/// its own.
		/// </summary>
		private static Icon defaultIcon;
		private string author, description;

		public ModuleInfoAttribute(string author, string description)
		{
			this.author = author;
			this.description = description;
		}
		public string Author { get { return author; } }
		public string Description { get { return description; } }
		/// <summary>
		/// Free text that GetDate returns as it stands; nothing here checks its form.
		/// </summary>
		public string Assemblied { get; set; }
		public string IconName { get; set; }
		public string Category { get; set; }

		private static ModuleInfoAttribute Get(Type type)
		{
			return (ModuleInfoAttribute)Attribute.GetCustomAttribute(type, typeof(ModuleInfoAttribute));
		}

		/// <summary>
		/// The icon the module names, embedded in its library under its namespace; a default icon
		/// when none is named or found.
		/// </summary>
		public static Icon GetIcon(Type type)
		{
			ModuleInfoAttribute info = Get(type);
			if (info != null && !string.IsNullOrEmpty(info.IconName))
			{
				// The resource name is the namespace, a dot and IconName: namespace A.B with
				// IconName "m.ico" gives "A.B.m.ico". A missing resource gives null and falls
				// through to the default.
				Stream stream = type.Assembly.GetManifestResourceStream(type.Namespace + "." + info.IconName);
				if (stream != null)
					return new Icon(stream);
			}
			if (defaultIcon == null)
			{
				// A 32 by 32 transparent image with a 24 by 24 square inset 4 pixels on each side.
				Bitmap bitmap = new Bitmap(32, 32);
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.Transparent);
					g.FillRectangle(Brushes.SteelBlue, 4, 4, 24, 24);
				}
				defaultIcon = Icon.FromHandle(bitmap.GetHicon());
			}
			return defaultIcon;
		}

		/// <summary>
		/// Empty string rather than null when the type carries no ModuleInfoAttribute.
		/// </summary>
		public static string GetAutor(Type type)
		{
			ModuleInfoAttribute info = Get(type);
			return info == null ? "" : info.author;
		}

		public static string GetDate(Type type)
		{
			ModuleInfoAttribute info = Get(type);
			return info == null || info.Assemblied == null ? "" : info.Assemblied;
		}

		public static string GetDescription(Type type)
		{
			ModuleInfoAttribute info = Get(type);
			return info == null ? "" : info.description;
		}
	}
}
