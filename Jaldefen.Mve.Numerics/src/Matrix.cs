using System;
using System.Xml;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Numerics
{
	/// <summary>
	/// Implements a matrix
	/// </summary>
  public class Matrix : IDataObject  {
		// width and height of the matrix
		int width, height;
		// element storage, row by row
		double[] matrix;
    /// <summary>
    /// returns width of the matrix
    /// </summary>
		public int Width { get { return width; } }
    /// <summary>
    /// returns height of the matrix
    /// </summary>
		public int Height { get { return height; } }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="w">width</param>
    /// <param name="h">height</param>
		public Matrix(int w, int h) {
			width = w; height = h;
			matrix = new double[h*w];
		}
    /// <summary>
    /// Constructor of an empty matrix that ReadData fills.
    /// </summary>
		Matrix() : this(0, 0) {}
    /// <summary>
    /// get/set element indexer.
    /// </summary>
		public double this[int row, int column] { 
      get { return matrix[row*width+column]; }
      set { matrix[row*width+column] = value; }
    }
    /// <summary>
    /// returns the inner data storage buffer.
    /// </summary>
		public double[] Array { get { return matrix; } }

	  /// <summary>
	  /// Must be able to write its state to XmlTextWriter
	  /// </summary>
    public void WriteData(XmlTextWriter xmlTextWriter)	{
		  xmlTextWriter.WriteElementString("Width", width.ToString(Globals.nfi));
      xmlTextWriter.WriteElementString("Height", height.ToString(Globals.nfi));
		  for (int i=0;i<height;i++) {
			  string strMatrix = "";
			  for (int j=0;j<width;j++) {
				  strMatrix += matrix[i*width+j].ToString(Globals.nfi) + " ";
			  }
			  xmlTextWriter.WriteElementString("Row", strMatrix);
		  }
    }

    /// <summary>
    /// Must be able to return a deep copy of itself
    /// </summary>
    public IDataObject DeepCopy() {
		  Matrix res = new Matrix(width, height);
		  System.Array.Copy(matrix, res.matrix, matrix.Length);
		  return res;
    }

	  /// <summary>
	  /// Must be able to read its state from XmlTextReader
	  /// </summary>
    public void ReadData(XmlTextReader xmlTextReader) {
      // the reader stands on the element that holds the matrix
      xmlTextReader.ReadStartElement();
      width = int.Parse(xmlTextReader.ReadElementString("Width"), Globals.nfi);
      height = int.Parse(xmlTextReader.ReadElementString("Height"), Globals.nfi);
      if (width < 0 || height < 0 || (width > 0 && height > int.MaxValue / width))
        throw new XmlException("Invalid matrix dimensions.");
      matrix = new double[height*width];
      for (int i = 0; i < height; i++) {
        string[] readTokens = xmlTextReader.ReadElementString("Row").Split(new char[] { ' ' }, width);
        for (int j = 0; j < width; j++) {
          matrix[i*width+j] = double.Parse(readTokens[j], Globals.nfi);
        }
      }
    }
    
    /// <summary>
	  /// Returns the libnames used by this structure itself
	  /// </summary>
    public string[] LibNames {
      get { return new string[1]{Globals.GetLibraryName(GetType())}; }
    }

    /// <summary>
    /// Should perform the internal consistence check.
    /// </summary>
    /// <returns>True when the internal consistence check succeeds false otherwise.</returns>
    public bool CheckConsistence() {
      int i;
      for (i=0;i<matrix.Length; i++) {
        if (double.IsInfinity(matrix[i])) return false;
        if (double.IsNaN(matrix[i])) return false;
      }
      
      return true;
    }
	}
}
