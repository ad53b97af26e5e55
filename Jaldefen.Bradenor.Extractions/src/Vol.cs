/*
 * Reads a three-dimensional scalar volume from a binary stream into an MveArray, using the
 * resolution, header size and bytes per voxel from the Vif descriptor. The constructor rejects
 * negative sizes and, on seekable streams, too-short data. It then skips the header and dispatches
 * on voxel width to a loader. Each loader fills the array with x varying fastest, tracks the raw
 * minimum and maximum, and reports progress once per z slice through the supplied handler.
 */
using System;
using System.IO;
using Jaldefen.Mve.Strings;
using Jaldefen.Mve.Visualization;
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Core;
using static Jaldefen.Mve.Core.Module;

namespace Jaldefen.Bradenor.Extractions
{
   internal class Vol
   {
      /// <summary>
      /// Raw extremes of the voxel values, seeded by the first voxel read; both stay 0 when the
      /// volume has no voxels.
      /// </summary>
      private double min;

      private double max;

      private MveArray data;

      public MveArray Data
      {
         get { return data; }
      }

      /// <summary>
      /// Invoked with a progress fraction; the constructor calls it without a null check, so it
      /// must be supplied.
      /// </summary>
      private ProgressInfoChangedEventHandler barHandler;


      public Scalar Max
      {
         get {return (Scalar)this.max;}
      }
      public Scalar Min
      {
         get { return (Scalar)this.min; }
      }

      public Vol(BinaryReader br, Vif vif, ProgressInfoChangedEventHandler barHandler)
      {
         this.barHandler = barHandler;
         
         int sizeX = (int)vif.Resolution.X;
         int sizeY = (int)vif.Resolution.Y;
         int sizeZ = (int)vif.Resolution.Z;
         // Only negative sizes are rejected; a zero size gives an empty array whose loaders read
         // nothing.
         if (sizeX < 0 || sizeY < 0 || sizeZ < 0)
         {
            throw new FormatException("Invalid volumetric data resolution.");
         }
         if (br.BaseStream.CanSeek)
         {
            // The product is taken in double so it cannot wrap as int arithmetic would. For
            // example, 256x256x100 voxels at 2 bytes plus a 512-byte header needs 13,107,712
            // bytes. Widths below 1 count as 1 so the switch can reject them.
            double required = (double)sizeX * sizeY * sizeZ * Math.Max((int)vif.BytesPerVoxel, 1) + Math.Max(vif.HeaderSize, 0);
            double available = br.BaseStream.Length - br.BaseStream.Position;
            if (required > available)
            {
               throw new EndOfStreamException("Volumetric data is shorter than its declared resolution.");
            }
         }
         data = new MveArray(typeof(Scalar), sizeX, sizeY, sizeZ);
         // Skips the header so the loaders start at the first voxel; on a non-seekable stream a
         // short file surfaces only when a loader's read throws.
         br.ReadBytes(vif.HeaderSize);

         // Loaders report k/depth after each slice, so with a depth of 4 the reports are 0, 0.25,
         // 0.5 and 0.75, never 1.
         this.barHandler(this, 0.0f);

         switch (vif.BytesPerVoxel)
         {
            case 1:
               this.LoadAsByte(br);
               break;
            case 2:
               this.LoadAsShort(br);
               break;
            case 4:
               this.LoadAsInt(br);
               break;
            default:
               throw new FormatException("Unsupported volumetric data type.");
         }
      }

      /// <summary>
      /// Reads one unsigned byte per voxel in x, then y, then z order; the first value seeds both
      /// min and max, so no sentinel is needed.
      /// </summary>
      private void LoadAsByte(BinaryReader br)
      {
         byte value;
         bool firstDataValue = true;
         for (int k = 0; k < data.Lengths[2]; k++)
         {
            for (int j = 0; j < data.Lengths[1]; j++)
            {
               for (int i = 0; i < data.Lengths[0]; i++)
               {
                  if (firstDataValue == true)
                  {
                     this.min = max = value = br.ReadByte();
                     firstDataValue = false;
                  }
                  else
                  {
                     value = br.ReadByte();
                     min = min > value ? value : min;
                     max = max < value ? value : max;
                  }
                  data[i, j, k] = (Scalar)(float)value;
               }
            }
            barHandler(this, (float)k / (float)data.Lengths[2]);
         }
      }
      /// <summary>
      /// Same walk as LoadAsByte, with signed 16-bit voxels that BinaryReader reads little-endian.
      /// </summary>
      private void LoadAsShort(BinaryReader br)
      {
         short value;
         bool firstDataValue = true;
         for (int k = 0; k < data.Lengths[2]; k++)
         {
            for (int j = 0; j < data.Lengths[1]; j++)
            {
               for (int i = 0; i < data.Lengths[0]; i++)
               {
                  if (firstDataValue == true)
                  {
                     this.min = max = value = br.ReadInt16();
                     firstDataValue = false;
                  }
                  else
                  {
                     value = br.ReadInt16();
                     min = min > value ? value : min;
                     max = max < value ? value : max;
                  }
                  data[i, j, k] = (Scalar)(float)value;
               }
            }
            barHandler(this, (float)k / (float)data.Lengths[2]);
         }
      }
      /// <summary>
      /// Same walk with signed 32-bit voxels, also read little-endian.
      /// </summary>
      private void LoadAsInt(BinaryReader br)
      {
         int value;
         bool firstDataValue = true;
         for (int k = 0; k < data.Lengths[2]; k++)
         {
            for (int j = 0; j < data.Lengths[1]; j++)
            {
               for (int i = 0; i < data.Lengths[0]; i++)
               {
                  if (firstDataValue == true)
                  {
                     this.min = max = value = br.ReadInt32();
                     firstDataValue = false;
                  }
                  else
                  {
                     value = br.ReadInt32();
                     min = min > value ? value : min;
                     max = max < value ? value : max;
                  }
                  // Magnitudes above 2^24 can round in the float cast, while min and max, held as
                  // doubles, keep the exact read value.
                  data[i, j, k] = (Scalar)(float)value;
               }
            }
            barHandler(this, (float)k / (float)data.Lengths[2]);
         }
      }
   }
}
