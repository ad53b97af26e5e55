/*
 * Wraps a string as a data object that writes its text as XML element content and reads it back;
 * instances come only from the explicit conversion from string, because the constructor is
 * private.
 */
using System.Xml;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Strings
{
	/// <summary>Text data object.</summary>
	[DataObject("Text.")]
	public class MveString : DataObject
	{
		private string text = "";

		private MveString()
		{
		}

		public static explicit operator MveString(string text)
		{
			MveString s = new MveString();
			s.text = text;
			return s;
		}

		public static explicit operator string(MveString s)
		{
			return s.text;
		}

		public override void WriteData(XmlTextWriter writer)
		{
			writer.WriteString(text);
		}

		public override void ReadData(XmlTextReader reader)
		{
			text = reader.ReadString();
		}

		public override bool CheckConsistence()
		{
			return true;
		}

		public override string ToString()
		{
			return text;
		}
	}
}
