/*
 * Holds the map editor's settings (open maps, help directories, recently opened maps, last map
 * folder, and each tool window's visibility, position and size) on top of the base class's named
 * configuration sections. MakeXmlSchema tells the base class which handler parses each section.
 * Load reads those sections through GetItems and fills in defaults when a section is missing.
 * Setters write through SetItems or SetNamedItems and then update the cached field. Load relies on
 * Init having already created the history list, because it replays saved entries through
 * InsertMapIntoHistory.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml;

namespace Jaldefen.Mve.MapEditor
{
	/// <summary>
	/// Summary description for MEConfig.
	/// </summary>
	public class MEConfig : Jaldefen.Mve.Core.AbstractConfig
	{
		#region Klicova slova
		internal const string LAST_MAPDIR = "last-mapdir";
		internal const string HELP_DIR = "help-dir";
		internal const string OPENED_MAPS = "opened-maps";
		internal const string HISTORY_OPENED_MAPS = "history-opened-maps";
		/// <summary>
		/// Cap on the recent-maps list; InsertMapIntoHistory drops the oldest entries beyond this
		/// count.
		/// </summary>
		internal const int MAX_MAPS_IN_HISTORY = 5;

		internal const string OUTPUT = "output-window";
		internal const string DEBUG = "debug-window";
		internal const string MODULE_VIEW = "moduleview-window";
		#endregion

		private string[] openedMaps;
		private string[] helpDirectories;
		private ArrayList historyOpenedMaps;
		private string lastMapDir;

		private Jaldefen.Mve.Core.CoreConfig coreConfig;


		#region Inicializace
		protected override void Init() 
		{
			// Empty arrays rather than null, so the getters return something usable before Load
			// has run.
			this.openedMaps = new string[0];
			this.helpDirectories = new string[0];
			this.historyOpenedMaps = new System.Collections.ArrayList();

			// Only used by the LibPaths setter.
			this.coreConfig = new Jaldefen.Mve.Core.CoreConfig();
		}
		

		protected override void Load() 
		{
			base.Load();

			// Nacteme otevrene mapy
			if((this.openedMaps=this.GetItems(OPENED_MAPS)) == null)
				this.openedMaps = new string[0];

			// Nacteme adresare s napovedou
			if((this.helpDirectories=this.GetItems(HELP_DIR)) == null)
				this.helpDirectories = new string[] {"./helps", "./mmdoc"};

			// Nacteme historii otevrenych map
			string[] items = this.GetItems(HISTORY_OPENED_MAPS);
			// Saved entries go through InsertMapIntoHistory, so duplicates collapse, the file
			// order becomes the recency order, and only the last five survive; each call also
			// writes the section back.
			if(items != null)
			{
				foreach (string x in items)
					this.InsertMapIntoHistory(x);
			}

			// Nactemeadresar posledni otevrene mapy
			if((items=this.GetItems(LAST_MAPDIR))==null)
				this.lastMapDir = ".";
			else
				this.lastMapDir = items[0];
		}

	
		/// <summary>
		/// Maps each section name to its handler type in the MveCore assembly: plain lists for
		/// paths and history, key/value sections for the windows (read by GetNamedItems).
		/// </summary>
		protected override XmlNode MakeXmlSchema() 
		{
			XmlDocument doc = new XmlDataDocument();
			doc.LoadXml(
				"<configSections>" + 
				"<section name='opened-maps' type='Jaldefen.Mve.Core.ListOfUniqueItemsHandler, MveCore' />" +
				"<section name='history-opened-maps' type='Jaldefen.Mve.Core.ListOfUniqueItemsHandler, MveCore' />" +
				"<section name='help-dir' type='Jaldefen.Mve.Core.ListOfUniqueItemsHandler, MveCore' />" + 
				"<section name='output-window' type='Jaldefen.Mve.Core.ListOfNamedItemsHandler, MveCore' />" + 
				"<section name='debug-window' type='Jaldefen.Mve.Core.ListOfNamedItemsHandler, MveCore' />" +
				"<section name='moduleview-window' type='Jaldefen.Mve.Core.ListOfNamedItemsHandler, MveCore' />" +
				"<section name='last-mapdir' type='Jaldefen.Mve.Core.ListOfItemsHandler, MveCore' />" +
				"<section name='lib-paths' type='Jaldefen.Mve.Core.ListOfUniqueItemsHandler, MveCore' />" +
				"</configSections>");

			return doc.DocumentElement;
		}
		#endregion


		/// <summary>
		/// Vrati true, kdyz je okno zobrazeno. Jinak false.
		/// </summary>
		/// <param name="name">Nazev okna.</param>
		/// <returns>Vrati true, kdyz je okno zobrazeno. Jinak false.</returns>
		internal bool IsWindowDiplayed(string name, bool initial)
		{
			Hashtable items;
			// Starts from the caller's default and overrides it only when the window section has a
			// "display" value that converts; for example "False" gives false, while "yes" throws
			// FormatException, which is swallowed, so the default is kept.
			if((items = this.GetNamedItems(name))!=null)
			{
				try
				{
					if(items.Contains("display"))
						initial = Convert.ToBoolean(items["display"]);
				}
				catch (Exception)
				{
				}
			}
			return initial;
		}

		/// <summary>
		/// Nastavi, jestli se ma zobrazit okno nebo ne.
		/// </summary>
		/// <param name="name">Nazev okna.</param>
		/// <param name="display">true, kdyz se okno ma zobrazit jinak false.</param>
		internal void SetWindowDisplay(string name, bool display)
		{
			// Keys and values are parallel arrays; SetNamedItems pairs them by index.
			string[] keys = new string[1] {"display"};
			string[] values = new string[1];
			try
			{
				values[0] = display.ToString();
			}
			catch (Exception)
			{
				values[0] = "True";
			}
			this.SetNamedItems(name, keys, values);
		}

		/// <summary>
		/// Vrati pozici zobrazovaciho okna nebo initial, kdyz jej nezjisti.
		/// </summary>
		/// <param name="name">Nazev okna.</param>
		/// <param name="initial">Vychozi pozice.</param>
		/// <returns>Pozice zobrazovaciho okna.</returns>
		internal Point GetWindowPosition(string name, Point initial)
		{
			Hashtable items;
			if((items = this.GetNamedItems(name))!=null)
			{
				try
				{
					// Both coordinates must be present. Convert.ToInt16 throws for text that is
					// not a number or lies outside -32768..32767, and any field not yet assigned
					// keeps the default. Point is a struct, so the caller's own value never
					// changes.
					if(items.Contains("positionx") && items.Contains("positiony"))
					{
						initial.X = Convert.ToInt16(items["positionx"]);
						initial.Y = Convert.ToInt16(items["positiony"]);
					}
				}
				catch (Exception)
				{
				}
			}

			return initial;
		}

		/// <summary>
		/// Nastavi pozici zobrazovaciho okna.
		/// </summary>
		/// <param name="name">Nazev okna.</param>
		/// <param name="position">Pozice okna.</param>
		internal void SetWindowPosition(string name, Point position)
		{
			// Each key is stored with the value at the same index, so the order here must match
			// the order of the values.
			string[] keys = new string[2] {"positionx", "positiony"};
			string[] values = new string[2];
			try
			{
				values[0] = position.X.ToString();
				values[1] = position.Y.ToString();
			}
			catch (Exception)
			{
				values[0] = "0";
				values[1] = "0";
			}
			this.SetNamedItems(name, keys, values);
		}

		/// <summary>
		/// Vrati velikost zobrazovaniho okna nebo initial hodnotu, kdyz selze.
		/// </summary>
		/// <param name="name">Nazev okna.</param>
		/// <param name="initial">Vychozi velikost.</param>
		/// <returns>Velikost zobrazovaciho okna.</returns>
		internal Size GetWindowSize(string name, Size initial)
		{
			Hashtable items;
			if((items = this.GetNamedItems(name))!=null)
			{
				try
				{
					if(items.Contains("width") && items.Contains("height"))
					{
						initial.Width = Convert.ToInt16(items["width"]);
						initial.Height = Convert.ToInt16(items["height"]);
					}
				}
				catch (Exception)
				{
				}
			}

			return initial;
		}

		/// <summary>
		/// Nastavi velikost zobrazovaciho okna
		/// </summary>
		/// <param name="name">Nazev zobrazovaciho okna.</param>
		/// <param name="size">Velikost okna.</param>
		internal void SetWindowSize(string name, Size size)
		{
			// Height comes before width here; because the keys are named, the stored order does
			// not matter to GetWindowSize.
			string[] keys = new string[2] {"height", "width"};
			string[] values = new string[2];
			try
			{
				values[0] = size.Height.ToString();
				values[1] = size.Width.ToString();
			}
			catch (Exception)
			{
				values[0] = "0";
				values[1] = "0";
			}
			this.SetNamedItems(name, keys, values);
		}

		/// <summary>
		/// Reads come from Globals.LibPaths, while writes are handed to the CoreConfig created in
		/// Init.
		/// </summary>
		internal string[] LibPaths
		{
			get { return Jaldefen.Mve.Core.Globals.LibPaths; }
			set { this.coreConfig.LibPaths = value; }
		}

		internal string[] OpenFiles
		{
			get { return this.openedMaps; }
			set
			{
				// The section is written first, then the same array reference is cached without a
				// copy.
				this.SetItems(OPENED_MAPS, value);
				this.openedMaps = value;
			}
		}

		/// <summary>
		/// Moves a map to the newest (last) position. Example: with five entries, adding a new
		/// sixth map makes Count 6; the loop runs once at i=5 and removes index 0, leaving 5
		/// entries, after which i=6 ends the loop.
		/// </summary>
		internal void InsertMapIntoHistory(string name)
		{
			if (this.historyOpenedMaps.Contains(name))
				this.historyOpenedMaps.Remove(name);

			this.historyOpenedMaps.Add(name);

			for (int i = MEConfig.MAX_MAPS_IN_HISTORY; i < this.historyOpenedMaps.Count; i++)
				this.historyOpenedMaps.RemoveAt(0);

			this.SetItems(HISTORY_OPENED_MAPS, this.historyOpenedMaps.ToArray(typeof(string)) as string[]);
		}

		internal string[] HistoryOpenedMaps
		{
			// Builds a new array on every call, so callers cannot change the stored history.
			get { return this.historyOpenedMaps.ToArray(typeof(string)) as string[]; }
		}

		internal string LastMapDir
		{
			get { return this.lastMapDir; }
			set 
			{
				// Stored as a one-element list, matching Load, which reads items[0].
				this.SetItems(LAST_MAPDIR, new string[1] {value});
				this.lastMapDir = value.Clone() as string;
			}
		}

		internal string[] HelpDirectories
		{
			get { return this.helpDirectories; }
			set 
			{ 
				this.SetItems(HELP_DIR, value);
				this.helpDirectories = value;
			}
		}
	}
}
