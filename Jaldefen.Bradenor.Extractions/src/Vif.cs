/*
 * Parses the text of a five-section settings file into read-only values: caption, source, header
 * size, bytes per voxel, signedness and four numeric triples. The constructor finds the headers
 * [Main], [Resolution], [Correction - position], [Correction - rotation] and [Distortion], and
 * cuts the text between consecutive headers. It passes each slice to ParseMainBlock, or to
 * ParseOtherBlocks with the Blocks value that names the triple to fill. Fields are written only
 * during construction, and a missing header or malformed slice ends construction with an
 * exception.
 */
using System;
using System.IO;
using Jaldefen.Mve.Strings;
using Jaldefen.Mve.Visualization;
using Jaldefen.Mve.Numerics;
using System.Text.RegularExpressions;

namespace Jaldefen.Bradenor.Extractions
{
   internal class Vif
   {
      /// <summary>
      /// Selects the triple that ParseOtherBlocks fills; its name also appears in that method's
      /// error message, e.g. "Bad syntax of [Rotation] block".
      /// </summary>
      private enum Blocks
      {
         Resolution = 0,
         Position = 1,
         Rotation = 2,
         Distortion = 3
      }
      private MveString caption = null;
      public MveString Caption
      {
         get
         {
            return caption;
         }
      }
      private MveString source = null;
      public MveString Source
      {
         get
         {
            return source;
         }
      }
      private int headerSize = 0;
      public int HeaderSize
      {
         get
         {
            return headerSize;
         }
      }
      private short bytesPerVoxel;
      public short BytesPerVoxel
      {
         get
         {
            return bytesPerVoxel;
         }
      }
      private bool signed = false;
      public bool Signed
      {
         get
         {
            return signed;
         }
      }
      /// <summary>
      /// Holds the trimmed text after '=' on split index 7 of the Main block; no getter exposes it.
      /// </summary>
      private string byteOrderFile = null;
      private Point3D resolution = null;
      public Point3D Resolution
      {
         get {return resolution;}
      }
      private Point3D position = null;
      public Point3D Position
      {
         get {return position;}
      }
      private Point3D rotation = null;
      public Point3D Rotation
      {
         get {return rotation;}
      }
      private Point3D distortion = null;
      public Point3D Distortion
      {
         get {return distortion;}
      }

      public Vif(string contentOfFile, string fileName)
      {
         // Makes int.Parse and float.Parse below read '.' as the decimal point whatever the
         // machine's settings; the culture stays changed on the calling thread after the
         // constructor returns.
         System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
         Match match;

         // Each header is searched case-insensitively from the start of the whole text, so the
         // sections must appear in this order; a later header standing before an earlier one makes
         // match.Index - beginIndex negative and Substring throws ArgumentOutOfRangeException.
         match = Regex.Match(contentOfFile, @"\[Main\]",
                                RegexOptions.IgnoreCase);
         if (!match.Success)
         {
            throw new FormatException(string.Format("File {0} not contain section [Main].", fileName));
         }
         // beginIndex points just past the previous header, so each slice starts with the rest of
         // that header's own line.
         int beginIndex = match.Index + match.Length;


         match = Regex.Match(contentOfFile, @"\[Resolution\]",
                                RegexOptions.IgnoreCase);
         if (!match.Success)
         {
            throw new FormatException(string.Format("File {0} not contain section [Resolution].", fileName));
         }
         this.ParseMainBlock(contentOfFile.Substring(beginIndex, match.Index - beginIndex));
         beginIndex = match.Index + match.Length;


         match = Regex.Match(contentOfFile, @"\[Correction - position\]",
                                RegexOptions.IgnoreCase);
         if (!match.Success)
         {
            throw new FormatException(string.Format("File {0} not contain section [Correction - position].", fileName));
         }
         this.ParseOtherBlocks(contentOfFile.Substring(beginIndex, match.Index - beginIndex), Blocks.Resolution);
         beginIndex = match.Index + match.Length;


         match = Regex.Match(contentOfFile, @"\[Correction - rotation\]",
                                RegexOptions.IgnoreCase);
         if (!match.Success)
         {
            throw new FormatException(string.Format("File {0} not contain section [Correction - rotation].", fileName));
         }
         this.ParseOtherBlocks(contentOfFile.Substring(beginIndex, match.Index - beginIndex), Blocks.Position);
         beginIndex = match.Index + match.Length;

         match = Regex.Match(contentOfFile, @"\[Distortion\]",
                                RegexOptions.IgnoreCase);
         if (!match.Success)
         {
            throw new FormatException(string.Format("File {0} not contain section [Distortion].", fileName));
         }
          // Unlike the earlier slices, the [Distortion] slice starts at its header, header
          // included, and runs to the end of the text.
          this.ParseOtherBlocks(contentOfFile.Substring(beginIndex, match.Index - beginIndex), Blocks.Rotation);
          this.ParseOtherBlocks(contentOfFile.Substring(match.Index, contentOfFile.Length - match.Index), Blocks.Distortion);
      }

      /// <summary>
      /// Reads one fixed field from each of split indexes 2 to 7, taking the trimmed text after the
      /// first '='; index 0 is what follows the header on its own line. A line without '=' or with
      /// nothing after it is skipped and its field keeps its default, and fewer than eight lines
      /// throw FormatException. Example: "size = 512" has '=' at index 5, so the text from index 6
      /// trims to "512".
      /// </summary>
      private void ParseMainBlock(string block)
      {
         // CRLF is tried before CR and LF, so a Windows line break yields one split rather than an
         // extra empty line.
         string[] lines = Regex.Split(block, @"\r\n|\r|\n",
                            RegexOptions.IgnorePatternWhitespace);
         int index = -1;
         if (lines.Length < 8)
         {
            throw new FormatException("Bad syntax of [Main] block");
         }
         for (int i = 2; i < 8; i++)
         {
            index = lines[i].IndexOf('=', 0);
            if (index != -1 && (index + 1) < lines[i].Length)
            {
               switch (i)
               {
                  case 2:
                     caption = (MveString)lines[i].Substring(index + 1, lines[i].Length - (index + 1)).Trim();
                     break;
                  case 3:
                     source = (MveString)lines[i].Substring(index + 1, lines[i].Length - (index + 1)).Trim();
                     break;
                  case 4:
                     headerSize = int.Parse(lines[i].Substring(index + 1, lines[i].Length - (index + 1)).Trim());
                     break;
                  case 5:
                     bytesPerVoxel = short.Parse(lines[i].Substring(index + 1, lines[i].Length - (index + 1)).Trim());
                     break;
                  case 6:
                     string s = lines[i].Substring(index + 1, lines[i].Length - (index + 1)).Trim();
                     // Compared after ToLower, so "Yes" and "NO" are accepted; any other word
                     // leaves signed as it was, false by default.
                     if (s.ToLower() == "no")
                     {
                        signed = false;
                     }
                     if (s.ToLower() == "yes")
                     {
                        signed = true;
                     }
                     break;
                  case 7:
                     byteOrderFile = lines[i].Substring(index + 1, lines[i].Length - (index + 1)).Trim();
                     break;
               }
            }
         }
      }

      /// <summary>
      /// Collects the trimmed text after '=' from split indexes 2, 3 and 4 into data[0..2], then
      /// parses them into a new triple chosen by blocks. Resolution uses whole numbers and the
      /// other three use floats. Fewer than five lines throw FormatException, and a line without a
      /// value leaves its entry null, which the parse rejects with ArgumentNullException.
      /// </summary>
      private void ParseOtherBlocks(string block, Blocks blocks)
      {

         string[] lines = Regex.Split(block, @"\r\n|\r|\n",
                            RegexOptions.IgnorePatternWhitespace);
         if (lines.Length < 5)
         {
            throw new FormatException(string.Format("Bad syntax of [{0}] block", blocks));
         }
         string[] data = new string[3];
         int index = -1;
         for (int i = 2; i < 5; i++)
         {
            index = lines[i].IndexOf('=', 0);
            if (index != -1 && (index + 1) < lines[i].Length)
            {
               switch (i)
               {
                  case 2:
                     data[0] = lines[i].Substring(index + 1, lines[i].Length - (index + 1)).Trim();
                     break;
                  case 3:
                     data[1] = lines[i].Substring(index + 1, lines[i].Length - (index + 1)).Trim();
                     break;
                  case 4:
                     data[2] = lines[i].Substring(index + 1, lines[i].Length - (index + 1)).Trim();
                     break;
               }
            }
         }
         switch (blocks)
         {
            case Blocks.Resolution:
               // int.Parse rejects "512.5" with FormatException, while the float blocks below
               // accept it.
               this.resolution = (Point3D)new Vector3D();
               this.resolution[0] = int.Parse(data[0]);
               this.resolution[1] = int.Parse(data[1]);
               this.resolution[2] = int.Parse(data[2]);
               break;
            case Blocks.Position:
               this.position = (Point3D)new Vector3D();
               // Under the invariant culture "1.5" parses as 1.5, but "1,5" becomes 15 because ','
               // is taken as a thousands separator.
               this.position[0] = float.Parse(data[0]);
               this.position[1] = float.Parse(data[1]);
               this.position[2] = float.Parse(data[2]);
               break;
            case Blocks.Rotation:
               this.rotation = (Point3D)new Vector3D();
               this.rotation[0] = float.Parse(data[0]);
               this.rotation[1] = float.Parse(data[1]);
               this.rotation[2] = float.Parse(data[2]);
               break;
            case Blocks.Distortion:
               this.distortion = (Point3D)new Vector3D();
               this.distortion[0] = float.Parse(data[0]);
               this.distortion[1] = float.Parse(data[1]);
               this.distortion[2] = float.Parse(data[2]);
               break;
         }
      }

   }
}
