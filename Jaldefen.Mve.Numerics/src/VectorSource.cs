/*
 * Supplies a configurable vector to downstream modules. The constructor starts with a one-element
 * VectorND. ReadConfig parses space-separated numbers and a type attribute from XML, and
 * WriteConfig writes them back. The Vect setter keeps the output port's declared type matched to
 * the stored vector's runtime type. Execute publishes the current vector on that port.
 */
using System;
using System.Xml;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Numerics
{
    /// <summary>
    /// Source of n-dimensional vector.
    /// </summary>
    [ModuleInfo("Alex Sample", "Source of n-dimensional vector.", Assemblied="2004-09-4", IconName="VectorSource.ico")]
    [PortInfo("output", "n-dimensional vector")]
    public class VectorSource : Module
    {
        /// <summary>
        /// Holds the vector to publish. It is replaced through Vect so that the port type follows
        /// it.
        /// </summary>
        internal IVector vect;

        /// <summary>
        /// Constructor.
        /// </summary>
        public VectorSource()
        {
            AddOutPort("output", typeof(VectorND));
            vect = new VectorND(new double[1]);
        }

        public override void Execute()
        {
            SetOutput("output", vect);
        }

        /// <summary>
        /// Gets VectorSourceSetup to setup the module through user interface.
        /// </summary>
        /// <returns></returns>
        public override ModuleSetup InvokeSetup()
        {
            return new VectorSourceSetup(this);
        }

        /// <summary>
        /// Parses the vector from the config element.
        /// </summary>
        /// <param name="config">Xml element which contains the config string.</param>
        public override void ReadConfig(XmlElement config)
        {
            string[] tokens;
            VectorND vect;

            // Trim matters for round-tripping: WriteConfig leaves a trailing space after VectorND
            // values, e.g. "1.5 2 " becomes "1.5 2" and then the tokens "1.5" and "2".
            tokens = config.InnerText.Trim().Split(' ');
            // Empty or blank text splits into a single empty token, so the current vector is kept
            // unchanged.
            if (tokens.Length == 1 && tokens[0].Length < 1) return;
            vect = new VectorND(new double[tokens.Length]);
            try
            {
                int i = 0;
                foreach (string d in tokens)
                {
                    // Parsing uses Globals.nfi, the same format WriteConfig uses, so written
                    // values read back consistently.
                    vect[i] = double.Parse(d, Globals.nfi);
                    i++;
                }
            }
            catch (FormatException)
            {
                throw new MveException(this, "Incorrect number format in Config file.");
            }

            // The values are first parsed into a VectorND and then converted by cast. An
            // unrecognised type value leaves the vector unchanged.
            switch (config.Attributes["type"].Value)
            {
                case "Vector2D":
                    this.Vect = (Vector2D) vect;
                    break;
                case "Vector3D":
                    this.Vect = (Vector3D) vect;
                    break;
                case "VectorND":
                    this.Vect = vect;
                    break;
            }
        }

        /// <summary>
        /// Writes the vector type and values to the config element.
        /// </summary>
        /// <param name="config">Xml element for the config string.</param>
        public override void WriteConfig(XmlElement config)
        {
            config.SetAttribute("type", vect.GetType().Name);
            switch (vect.GetType().Name)
            {
                case "Vector2D":
                    Vector2D vector2D = (Vector2D)vect;
                    config.InnerText = vector2D.X.ToString(Globals.nfi)
                        + " " + vector2D.Y.ToString(Globals.nfi);
                    break;
                case "Vector3D":
                    Vector3D vector3D = (Vector3D)vect;
                    config.InnerText = vector3D.X.ToString(Globals.nfi) + " "
                        + vector3D.Y.ToString(Globals.nfi) + " " + vector3D.Z.ToString(Globals.nfi);
                    break;
                case "VectorND":
                    {
                        foreach (double x in ((VectorND)vect).Values)
                        {
                            // Appends to the existing InnerText, so each value is followed by a
                            // space, including the last.
                            config.InnerText += x.ToString(Globals.nfi) + " ";
                        }
                        break;
                    }
            }
        }

        // Services
        internal IVector Vect
        {
            get { return this.vect; }
            set
            {
                // Re-declaring the port only when the runtime type changes keeps connections typed
                // to the vector actually emitted, e.g. VectorND to Vector3D.
                if (vect.GetType()!=value.GetType())
                {
                    RemoveOutPort("output");
                    AddOutPort("output",value.GetType());
                }
                vect = value;
            }
        }
    }
}
