using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.Design;

namespace Jaldefen.Mve.MapEditor
{
	/// <summary>
	/// Prvek dokovaci listy prepinacu.
	/// </summary>
	[ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.All)]
	public class ToolStripNumericUpDown : ToolStripControlHost
	{
		/// <summary>
		/// Zodpovidajici kontrola.
		/// </summary>
		protected NumericUpDown _this;

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public ToolStripNumericUpDown()
			: base(new NumericUpDown())
		{
			InitializeComponent();
			this._this = (NumericUpDown)Control;
		}


		/// <summary>
		/// Event ValueChange.
		/// </summary>
		[Category("Action")]
		[Description("Occurs when the value in the up down control changes.")]
		[Browsable(true)]
		public event EventHandler ValueChanged
		{
			add { this._this.ValueChanged += value; }
			remove { this._this.ValueChanged -= value; }
		}

		/// <summary>
		/// Hodnota zodpovidajici up-dwon kontroly.
		/// </summary>
		[Category("Appearance")]
		[Description("The current value of the numeric up-down control.")]
		[Browsable(true)]
		public decimal Value
		{
			get { return this._this.Value; }
			set { this._this.Value = value; }
		}

		/// <summary>
		/// Pocet desetinnych mist.
		/// </summary>
		[Category("Data")]
		[Description("Indicates the number of decimal places to display.")]
		[Browsable(true)]
		public int DecimalPlaces
		{
			get { return this._this.DecimalPlaces; }
			set { this._this.DecimalPlaces = value; }
		}

		/// <summary>
		/// Inkrement/Dekrement stisk.
		/// </summary>
		[Category("Data")]
		[Description("Indicates the amount to increment or decrement on each button click.")]
		[Browsable(true)]
		public decimal Increment
		{
			get { return this._this.Increment; }
			set { this._this.Increment = value; }
		}

		/// <summary>
		/// Maximalni hodnota.
		/// </summary>
		[Category("Data")]
		[Description("Indicates the maximum value for the numeric up-down control.")]
		[Browsable(true)]
		public decimal Maximum
		{
			get { return this._this.Maximum; }
			set { this._this.Maximum = value; }
		}

		/// <summary>
		/// Minimalni hodnota.
		/// </summary>
		[Category("Data")]
		[Description("Indicates the minimum value for the numeric up-down control.")]
		[Browsable(true)]
		public decimal Minimum
		{
			get { return this._this.Minimum; }
			set { this._this.Minimum = value; }
		}


		#region Komponent Designer generated code
		/// <summary>
		/// Uvolneni pouzitych zdroju.
		/// </summary>
		/// <param name="disposing">true pokud se maji uvolnit i spravovane prostredky; v opacnem pripade false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Metoda pro podporu Designeru - neupravujte obsah teto metody v editoru kodu.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
