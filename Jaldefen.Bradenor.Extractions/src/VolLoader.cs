using System.IO;
using System;
using System.Text;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

using Jaldefen.Mve.Core;
using Jaldefen.Mve.Visualization;
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Strings;

namespace Jaldefen.Bradenor.Extractions
{
    /// <summary>
    /// Module load volumetric data from .vol file format.
    /// </summary>
    [ModuleInfo("Petr Ukazka", "Module load volumetric data from .vol file format.", IconName = "Default.ico", Assemblied = "2006-07-22", Category = "Bradenor")]
    [PortInfo("Out", "RegGridND")]
    public class VolLoader:Module
    {
        /// creates a new object instance of the VolLoader class with a new output port
        public VolLoader()
        {
            AddOutPort("Out", typeof(RegGridND));
            AddInPort("FileName", typeof(MveString), false);
        }


        /// <summary>
        /// This property describes filename to read data from.
        /// </summary>
        private string volFileName = string.Empty;
        private string vifFileName = string.Empty;
        private bool paramsChanged = true;
        string pointAttributName = "Values";

        [Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
        [Description("File to load data from. Should be in the .vol format.")]
        public string FileName
        {
            get { return this.volFileName; }
            set
            {
                if (value != "")
                {
                    this.volFileName = value; 
                    paramsChanged = true;
                }
                else
                    throw new MveException(this, "FileName property cannot be set to an empty string!");
            }
        }
        /// <summary>
        /// VolLoader generate RegGridND 
        /// name of the point attributs can be set following this property 
        /// </summary>
        [Description("Set name of gridND point attributes. Default set to \"Values\"")]
        public string PointAttributeName
        {
            get { return pointAttributName; }
            set 
            { 
                if (value == string.Empty)
                    throw new MveException(this, "Attribut property cannot be set to an empty string!");
                else
                    pointAttributName = value;
                paramsChanged = true;
            }
        }


        private RegGridND grid3D; // support RGB too



        /// <summary>
        /// Loads data from given file.
        /// </summary>
        public override void Execute()
        {
            if (IsAllDataSame() && (!paramsChanged))
                SetOutput("Out", this.grid3D, true);
            else
            {
                if (GetInput("FileName") != null) // was connected, override current data
                    volFileName = (string)(MveString)GetInput("FileName");
                
                if (File.Exists(volFileName))
                {                    
                    GC.Collect();
                    LoadData();                    
                    SetOutput("Out", this.grid3D);
                    paramsChanged = false;
                }
                else throw new FileNotFoundException(string.Format("File {0} not exists. File name cannot be set to an empty string!", volFileName));
            }
        }
        private void LoadData()
        {
            long t1;
            //If the .VOL format is the file extension read the data
            if (volFileName.EndsWith(".vol") || volFileName.EndsWith(".VOL"))
            {
                vifFileName = Path.ChangeExtension(volFileName, ".vif");

                if (File.Exists(vifFileName))
                {
                    t1 = Environment.TickCount;

                    //the .vif file is thenn opened
                    Vif vif;
                    using (StreamReader vifSr = new StreamReader(vifFileName, Encoding.ASCII))
                        //Creat new Vif object
                        vif = new Vif(vifSr.ReadToEnd(), vifFileName);

                    //event for progress notification
                    ProgressInfoChangedEventHandler progressInfoChangedEventHandler = new ProgressInfoChangedEventHandler(UpdateProgress);

                    //The .VOL file is opened
                    FileStream volFileStream = new FileStream(volFileName, FileMode.Open, FileAccess.Read, FileShare.None);
                    BinaryReader volReader = new BinaryReader(volFileStream);

                    //Create new Vol object; the .VOL file is closed after it
                    Vol vol;
                    using (volReader)
                        vol = new Vol(volReader, vif, progressInfoChangedEventHandler);

                    int[] size = new int[3] { (int)(vif.Resolution.X - 1), (int)(vif.Resolution.Y - 1), (int)(vif.Resolution.Z - 1) };
                    grid3D = new RegGridND(size);
                    grid3D.AddPointAttrs(pointAttributName, vol.Data);

                    //Store the Vif information for reconstructing the data
                    grid3D.UserTags.Add("Source", vif.Source);
                    grid3D.UserTags.Add("Caption", vif.Caption);
                    grid3D.UserTags.Add("Min", vol.Min);
                    grid3D.UserTags.Add("Max", vol.Max);
                    grid3D.UserTags.Add("Position", vif.Position);
                    grid3D.UserTags.Add("Rotation", vif.Rotation);
                    grid3D.UserTags.Add("Distortion", vif.Distortion);
                    FileInfo info = new FileInfo(volFileName);
                    
                }
                else
                    throw new System.IO.FileNotFoundException(string.Format("File \"{0}\" not found. Vif file is contain description of .vol file ", vifFileName));                
            }
            else
                throw new System.IO.FileNotFoundException(string.Format("Bad file \"{0}\" format, file should be .vol format.", volFileName));
        }

        private void UpdateProgress(object sender, float percent)
        {
            ProgressInfo(percent);
        }
    }
}
