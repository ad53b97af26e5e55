/*
 * Writes the data object arriving on "Input" to an XML file and passes the same object on through
 * an "Output" port that exists only while "Input" is connected. Execute skips the file when the
 * inputs are unchanged and a save to the current file name has already succeeded. Otherwise it
 * opens the file, forwards the input, and serializes it through WriteDataObjectXML. The result is
 * a dataobject element holding a libraries list and a data element tagged with the object's type
 * name, which is the layout XmlLoader reads back. The file name is stored in the module configuration as plain inner text
 * and is edited through XmlSaverSetup.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Xml;
using System.Text;

using Jaldefen.Mve.Core;
using Jaldefen.Mve;

namespace Jaldefen.Mve.Elementals
{
	/// <summary>
	/// Module for saving data object into XML file
	/// </summary>
	[PortInfo("Input", "Data to save")]
	[ModuleInfo("Alex Carter","Module for saving data into XML file.",Assemblied="2004-06-19",IconName="XmlSaver.ico",Category="Output")]
	public class XmlSaver : Module
	{
		private string fileName;
		/// <summary>
		/// Set to true only after the writer closes without an error escaping, and back to false by
		/// a new file name; while true, runs with unchanged input take the fast path and leave the
		/// file alone.
		/// </summary>
		private bool dataSaved;

		/// <summary>
		/// with its negative ports (input)
		/// </summary>
		public XmlSaver()
			: base()
		{
			// No "Output" is created here; the connect handler adds it with the upstream port's
			// type, so downstream links see the concrete type rather than IDataObject.
			AddInPort("Input",typeof(Core.IDataObject));
			this.fileName="Default_XmlSave.xml";
			this.PortConnecting+=new Module.PortConnectingEventHandler(XmlSaver_OnConnectEvent);
			this.PortDisconnecting+=new PortDisconnectingEventHandler(XmlSaver_OnDisconnectEvent);
		}

		#region Events

		/// <summary>
		/// Is called when disconnecting some port. When "Input" port is disconnected its
		/// output negative port "Output" is removed.
		/// </summary>
		private void XmlSaver_OnDisconnectEvent(object source, InPort portTo, out bool allowed)
		{
			if (portTo.Name=="Input")
			{
				// Output disappears together with the input link, so the module has no output
				// while nothing is connected.
				RemoveOutPort("Output");
			}
			allowed=true;
		}

		/// <summary>
		/// Is called when connecting some port. When "Input" port is connected its
		/// output negative port "Output" is added.
		/// </summary>
		private void XmlSaver_OnConnectEvent(object source, OutPort portFrom, InPort portTo, out bool allowed)
		{
			if (portTo.Name=="Input")
			{
				// Output copies the PortType of the source port being connected, so it is only as
				// specific as that source.
				AddOutPort("Output",portFrom.PortType);
			}
			allowed=true;
		}

		#endregion


		/// <summary>
		/// the name of an output file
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
				this.fileName=value;
				dataSaved=false;
			}
		}		


		/// <summary>
		/// Performs module's action.
		/// </summary>
		public override void Execute() 
		{
			// Both conditions are needed: unchanged inputs alone would skip writing on the very
			// first run, before any file exists.
			if (IsAllDataSame()&&dataSaved)
			{
				SetOutput("Output",GetInput("Input"),true);
				return;
			}

			// we are gonna write some XML data
			XmlTextWriter writer;
			try
			{
				// Encoding.Default is the machine's ANSI code page, so the encoding declared in
				// the file depends on the computer that writes it.
				writer=new XmlTextWriter(this.FileName,Encoding.Default);			
			}
			catch (Exception)
			{
				// Any failure to create the file, such as a bad path or missing rights, is
				// reported with the file name instead of the original exception.
				throw new MveException(this,"Cannot open file "+this.FileName+".");
			}
			try
			{
				try
				{
					Core.IDataObject inputData=GetInput("Input");

					// The input is forwarded before serialization starts, so Output is already set
					// even if writing fails below.
					SetOutput("Output",inputData);

					writer.Formatting=Formatting.Indented;
					writer.WriteStartDocument();
					WriteDataObjectXML(writer, inputData);
					writer.WriteEndDocument();
				}
				catch (Exception e)
				{
					// The error text is written into the file as an XML comment before being
					// rethrown, so a partial file records why it stopped; a writer left in its
					// error state takes no comment, and the original error is kept.
					if(writer.WriteState!=WriteState.Error)
						writer.WriteComment("Error ocured while writing XML data file!\r\n Exception message: "+e.Message);
					throw new MveException(this,e.Message);
				}
			}
			finally
			{
				// Runs on success and failure alike so the file handle is always released;
				// dataSaved stays false if an exception escaped.
				writer.Flush();
				writer.Close();
			}
			dataSaved=true;
		}

		/// <summary>
		/// Writes the specified data object to the given XmlTextWriter.
		/// </summary>
		/// <param name="writer">The XmlTextWriter to which to write the data.</param>
		/// <param name="inputData">The IDataObject to write to the XmlTextWriter.</param>
		public static void WriteDataObjectXML(XmlTextWriter writer, Core.IDataObject inputData)
		{
			writer.WriteStartElement("dataobject");

			// writing libraries
			writer.WriteStartElement("libraries");
			// The count attribute tells XmlLoader how many lib elements to read before it stops.
			writer.WriteAttributeString("count",inputData.LibNames.Length.ToString());
			foreach (string libName in inputData.LibNames)
			{
				writer.WriteStartElement("lib");
				// ".dll" is appended here and XmlLoader cuts the last four characters to recover
				// the bare name.
				writer.WriteString(libName+".dll");
				writer.WriteEndElement();
			}
			writer.WriteEndElement(); // libraries

			// writing data
			writer.WriteStartElement("data");
			// The runtime type's full name is written, not the port type, so the loader can
			// recreate the exact class.
			writer.WriteAttributeString("type",inputData.GetType().FullName);
			// The payload format belongs to the object itself and must match what its ReadData
			// expects.
			inputData.WriteData(writer);
			writer.WriteEndElement(); // data

			writer.WriteEndElement(); // dataobject	
		}


		/// <summary>
		/// Writes the module configuration.
		/// </summary>
		/// <param name="config">The configuration element.</param>
		public override void WriteConfig(XmlElement config)
		{
			// Only the file name is persisted; ReadConfig assigns it back unchanged.
			config.InnerText=FileName;
		}

		/// <summary>
		/// Reads the module configuration.
		/// </summary>
		/// <param name="config">The configuration element.</param>
		public override void ReadConfig(XmlElement config)
		{
			FileName=config.InnerText;
		}		

		/// <summary>
		///  Called when user wants to set up this module (initialize after deserialization)
		/// </summary>
		/// <returns>Setup object (derived from ModuleSetup)</returns>
		public override ModuleSetup InvokeSetup()
		{
			return (new XmlSaverSetup(this));
		}

	}
}
