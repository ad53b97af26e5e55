/*
 * Plain value types for grid-based geometry. A vertex holds a position, a normal, a scalar value
 * and an index. An edge pairs two integer indices. A cube wraps a vertex array, and a face holds
 * three vertices.
 */
using System;
using Jaldefen.Mve.Numerics;

namespace Jaldefen.Bradenor.Extractions
{  
   internal struct Vertex
   {
      public Vector3D coords;
      public Vector3D normal;
      public int index;
      public double value; 

      public Vertex(Vector3D coords, Vector3D normal, double value, int id)
      {
         this.coords = coords;
         this.normal = normal;
         this.value = value;
         this.index = id;
      }
   }
   internal struct Edge : IEquatable<Edge>
   {
      public int p1;
      public int p2;

      public Edge(int x, int y)
      {
         this.p1 = x;
         this.p2 = y;
      }

      /// <summary>
      /// The hash is the product of both indices, so (2,3) and (3,2) both hash to 6, yet Equals
      /// tells them apart.
      /// </summary>
      public override int GetHashCode()
      {
         return this.p1 * this.p2;
      }

      /// <summary>
      /// Indices are compared in order, so Edge(1,4) does not equal Edge(4,1).
      /// </summary>
      public bool Equals(Edge other)
      {
         if (this.p1 == other.p1 && this.p2 == other.p2)
         {
            return true;
         }
         else
         {
            return false;
         }
      }
   }
   internal struct Cube
   {
      public Vertex[] p;

      public Cube(Vertex[] points)
      {
         this.p = points;
      }
   }
   internal struct Face
   {
      public Vertex V1;
      public Vertex V2;
      public Vertex V3;

      public Face(Vertex v1, Vertex v2, Vertex v3)
      {
         this.V1 = v1;
         this.V2 = v2;
         this.V3 = v3;
      }
   }
}
