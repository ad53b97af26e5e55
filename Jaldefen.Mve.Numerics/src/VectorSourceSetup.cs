/*
 * Shows a VectorSource's vector as a type choice plus a space-separated list of components, and on
 * OK turns the edited text back into a vector stored in the source. The constructor fills both
 * controls from source.Vect, so the source must already hold a vector. OnOkClick parses every
 * token into one VectorND, checks the token count against the chosen type, and then stores either
 * that VectorND or its 2D or 3D conversion.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Numerics
{
    /// <summary>
    /// Setup panel for VectorSource: the vector type and its components.
    /// </summary>
    public class VectorSourceSetup : ModuleSetup
    {
        private System.Windows.Forms.ComboBox typeBox;
        private System.Windows.Forms.TextBox valuesBox;
        private System.Windows.Forms.Label valuesLabel;
        private VectorSource source;

        /// <summary>
        /// Constructor. The panel starts with the source's current vector.
        /// </summary>
        /// <param name="source">The module to set up.</param>
        public VectorSourceSetup(VectorSource source)
        {
            InitializeComponent();

            this.source = source;
            // The combo item must equal the vector's short type name, for example "Vector3D".
            typeBox.SelectedItem = source.Vect.GetType().Name;
            string text = "";
            for (int i = 0; i < source.Vect.Length; i++)
                text += source.Vect[i].ToString(Globals.nfi) + " ";
            valuesBox.Text = text.Trim();
        }

        private void InitializeComponent()
        {
            this.typeBox = new System.Windows.Forms.ComboBox();
            this.valuesLabel = new System.Windows.Forms.Label();
            this.valuesBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // typeBox
            // 
            this.typeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.typeBox.Items.AddRange(new object[] { "Vector2D", "Vector3D", "VectorND" });
            this.typeBox.Location = new System.Drawing.Point(1, 2);
            this.typeBox.Name = "typeBox";
            this.typeBox.Size = new System.Drawing.Size(238, 21);
            this.typeBox.TabIndex = 0;
            // 
            // valuesLabel
            // 
            this.valuesLabel.Location = new System.Drawing.Point(1, 28);
            this.valuesLabel.Name = "valuesLabel";
            this.valuesLabel.Size = new System.Drawing.Size(238, 16);
            this.valuesLabel.Text = "Components (separated by spaces):";
            // 
            // valuesBox
            // 
            this.valuesBox.Location = new System.Drawing.Point(1, 46);
            this.valuesBox.Name = "valuesBox";
            this.valuesBox.Size = new System.Drawing.Size(238, 20);
            this.valuesBox.TabIndex = 1;
            // 
            // VectorSourceSetup
            // 
            this.Controls.Add(this.typeBox);
            this.Controls.Add(this.valuesLabel);
            this.Controls.Add(this.valuesBox);
            this.Name = "VectorSourceSetup";
            this.Size = new System.Drawing.Size(240, 68);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Sets the typed vector to the source; a component that is not a number or a
        /// wrong count of components keeps the dialog open.
        /// </summary>
        /// <returns>True when the vector was set.</returns>
        public override bool OnOkClick()
        {
            string type = (string)typeBox.SelectedItem;
            string[] tokens = valuesBox.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Every component goes into one VectorND first. The Vector2D and Vector3D cases are
            // then made from it by its explicit conversions, which copy the first two or three
            // elements.
            VectorND vect = new VectorND(new double[tokens.Length]);
            for (int i = 0; i < tokens.Length; i++)
            {
                double d;
                if (!double.TryParse(tokens[i], System.Globalization.NumberStyles.Float, Globals.nfi, out d))
                {
                    MessageBox.Show(this, "\"" + tokens[i] + "\" is not a number.", "VectorSource");
                    return false;
                }
                vect[i] = d;
            }

            // count is the exact number of components the type needs, or 0 for VectorND, which
            // accepts any count above zero. For example, Vector3D with the text "1 2" gives 3 !=
            // 2, so the dialog stays open.
            int count = type == "Vector2D" ? 2 : type == "Vector3D" ? 3 : 0;
            if (count > 0 ? tokens.Length != count : tokens.Length == 0)
            {
                MessageBox.Show(this, type + " needs " + (count > 0 ? count.ToString() : "at least one")
                    + " components, " + tokens.Length + " given.", "VectorSource");
                return false;
            }
            switch (type)
            {
                case "Vector2D":
                    source.Vect = (Vector2D)vect;
                    break;
                case "Vector3D":
                    source.Vect = (Vector3D)vect;
                    break;
                case "VectorND":
                    source.Vect = vect;
                    break;
            }
            return true;
        }
    }
}
