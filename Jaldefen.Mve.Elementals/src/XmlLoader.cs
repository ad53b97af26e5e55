/*
 * Reads a data object from an XML file in the layout XmlSaver writes. Setting FileName scans the
 * file once to collect the library names and the data type name, resolves that type and retypes
 * "Output" to it, so the port type is known before any run. Execute parses the file again and
 * builds the object through ReadFromDataElement, using the library list gathered by the setter. It
 * reuses the cached object when the name has not changed, Reload is off and an object exists. DTD
 * processing is prohibited on both readers.
 */
using System;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.ComponentModel;
using System.Xml;
using System.Collections;

using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Elementals
{
	/// <summary>
	/// Module for loading data object from Xml file
	/// </summary>
	[PortInfo("Output", "Readed data object (IDataObject)")]
	[ModuleInfo("Alex Carter, Sam Turner","Module for reading data object from XML file.",Assemblied="2004-06-19",IconName="XmlLoader.ico",Category="Input")]
	public class XmlLoader : Module
	{
		private string fileName;
		private IDataObject data;
		/// <summary>
		/// Filled only by the FileName setter, so Execute and ReadFromDataElement depend on that
		/// setter having run first.
		/// </summary>
		private ArrayList readedLibNames = null;
		private bool reload;
		/// <summary>
		/// Starts true so the first Execute always parses the file.
		/// </summary>
		private bool paramsChanged=true;

		/// <summary>
		/// with its positive port output
		/// </summary>
		public XmlLoader() : base()
		{
			AddOutPort("Output",typeof(Core.IDataObject));
			this.fileName="";
		}

		/// <summary>
		/// decide whether or not will the module perform read operation each time the data is requested
		/// </summary>
		[Description("Deterimines wether or not will the file be reparsed each time data are requested. Set to tru when some other program changes the xml data, otherwise keep the false value to speed up the computation")]
		public bool Reload
		{
			get
			{
				return reload;
			}
			set
			{
				reload=value;
			}
		}

		/// <summary>
		/// the name of file to load
		/// </summary>
		[Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
		public string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				paramsChanged=true;
				this.fileName=value;
				// The list is replaced on every assignment, even when the same name is set again.
				readedLibNames= new ArrayList();
				// An empty name resets Output to the DataObject type without opening any file.
				if (this.FileName=="")
				{
					RemoveOutPort("Output");
					AddOutPort("Output",typeof(DataObject));
				}
				else
				{
					XmlTextReader reader = null;
					try
					{
						reader = new XmlTextReader(this.FileName);
						reader.DtdProcessing = DtdProcessing.Prohibit;
						int depth = 0;
						string DataTypeName = null;

						while (reader.Read())
						{
							if (reader.NodeType == XmlNodeType.Element)
							{
								// depth counts open elements: the dataobject root is depth 1, so
								// its direct data child is depth 2.
								depth++;
								switch (reader.Name)
								{
									case "libraries":
									{
										// count limits how many lib elements are taken, for
										// example count 2 stops after the second; a missing
										// attribute makes int.Parse throw, which is reported as
										// MveException.
										int libCount = int.Parse(reader.GetAttribute("count"));
										int cnt = 0;
										while (reader.Read() && (cnt < libCount))
										{
											if (reader.NodeType == XmlNodeType.Element && reader.Name == "lib")
											{
												string libName = reader.ReadString().Trim();
												// Drops the ".dll" the saver appended, for example
												// "Numerics.dll" becomes "Numerics".
												libName = libName.Substring(0, libName.Length - 4);
												readedLibNames.Add(libName);
												cnt++;
											}
										}
										break;
									}
									case "data":
									{
										// Only the first data element directly under the root is
										// used, so elements named data inside the payload do not
										// change the type.
										if ((depth == 2) && (DataTypeName == null))
										{
											DataTypeName = reader.GetAttribute("type");
										}
										break;
									}
								}
							}

							else if (reader.NodeType == XmlNodeType.EndElement)
							{
								depth--;
							}
						}
						reader.Close();
						if (DataTypeName == null)
						{
							throw new MveException(this, "Corrupt XML file, data type name not found. Please check the saver used to create the XML, or changes made to the file.");
						}

						// The type name is looked up among the listed libraries; a null result, or
						// a type that does not implement IDataObject, is rejected.
						Type DataObjectType = Globals.FindType(readedLibNames, DataTypeName);
						if ((DataObjectType == null) || !typeof(IDataObject).IsAssignableFrom(DataObjectType))
						{
							throw new MveException(this, "Bad data format in XML file.");
						}
						// The port is replaced only when the full type name actually differs from
						// the current one.
						if (DataObjectType.FullName != GetOutPort("Output").PortType.FullName)
						{
							RemoveOutPort("Output");
							AddOutPort("Output", DataObjectType);
						}
					}
					catch(Exception e)
					{
						// Every error, including the MveExceptions thrown above, is rewrapped with
						// only its message kept; the file is released first.
						if (reader != null)
							reader.Close();
						throw new MveException(this,e.Message);
					}
				}
			}
		}		
		

		/// <summary>
		/// Performs module's action.
		/// </summary>
		public override void Execute() 
		{
			// Reparses when the name changed, when Reload is set, or when nothing has been loaded
			// yet.
			if (paramsChanged || this.reload||this.data==null)
			{
				XmlTextReader reader=null;
				try
				{
					reader=new XmlTextReader(this.FileName);
					reader.DtdProcessing=DtdProcessing.Prohibit;
					string DataTypeName="";
					while(reader.Read())
					{
						// ReadData consumes nodes from the same reader, so the loop resumes
						// wherever the object stopped reading.
						if (reader.NodeType==XmlNodeType.Element && reader.Name=="data")
						{
							DataTypeName = reader.GetAttribute("type");
							// An empty type attribute is rejected rather than passed to the type
							// lookup.
							if (DataTypeName != "")
							{
								data = XmlLoader.ReadFromDataElement(reader, readedLibNames, DataTypeName);
								SetOutput("Output", data);
								this.paramsChanged = false;
							}
							else
							{
								throw new MveException(this, "Data element found without a proper data type. Check the saver used to create the file, and the reader implementation.");
							}

						}
					}
					reader.Close();
				}
				catch(Exception e)
				{
					// the file is released on an error too
					if(reader!=null)
						reader.Close();
					throw new MveException(this,e.Message);
				}
			}
			else
				SetOutput("Output",data,true);
		}

        /// <summary>
        /// Reads the data object from the data element of the specified XmlTextReader.
        /// </summary>
        /// <param name="reader">The XmlTextReader from which to read the data.</param>
        /// <param name="libNames">The list of strings corresponding to the libraries specified in the libraries element.</param>
        /// <param name="dataTypeName">The data object's type name.</param>
        /// <returns>The deserialized IDataObject.</returns>
        public static IDataObject ReadFromDataElement(XmlTextReader reader, ArrayList libNames, string dataTypeName)
        {
            // Needs at least one library and a non-empty type name; a file whose libraries count
            // is 0 is rejected.
            if ((libNames.Count != 0) && (dataTypeName != ""))
            {
                Type DataObjectType = Globals.FindType(libNames, dataTypeName);
                if ((DataObjectType == null) || !typeof(IDataObject).IsAssignableFrom(DataObjectType))
                {
                    throw new MveException((Type)null, "Bad data format in XML file.");
                }
                // Passing true lets Activator use a non-public parameterless constructor.
                IDataObject dataObject = (IDataObject) Activator.CreateInstance(DataObjectType, true);
                // Only types derived from DataObject receive the library names through AddLibName;
                // other IDataObject types get none.
                if (typeof(DataObject).IsAssignableFrom(DataObjectType))
                {
                    foreach (string libName in libNames)
                    {
                        ((DataObject) dataObject).AddLibName(libName);
                    }
                }
                // The reader is positioned on the data element when ReadData starts.
                dataObject.ReadData(reader);
                return dataObject;
            }
            else
            {
                throw new MveException((Type)null, "Bad data format in XML file.");
            }
        }

		/// <summary>
		///  Called when user wants to set up this module
		/// </summary>
		/// <returns>Setup object (derived from ModuleSetup)</returns>
		public override ModuleSetup InvokeSetup()
		{
			return (new XmlLoaderSetup(this));
		}
	}
}
