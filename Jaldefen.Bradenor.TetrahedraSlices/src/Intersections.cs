/*
 * Turns each cut tetrahedron's crossing edges into slice points and links those points into a
 * closed polygon, then gives each point an intensity. intersectionsAndJoins must run before
 * intensitiesInIntersections. That method reads every IntersectionInfo in order and appends one
 * Scalar for each, so scene.intensitiesCells stays index-aligned with scene.intersectionCells.
 */
using System;
using System.Collections;
using Jaldefen.Mve;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Visualization;
using Jaldefen.Mve.Numerics;


namespace Jaldefen.Bradenor.TetrahedraSlices
{
	internal class Intersections
	{
		/// <summary>
		/// Each crossing edge gets a new point, even when a neighbouring tetrahedron shares that
		/// edge. Point p + t(q - p) lies on the plane when t = -(n·p + d)/(n·(q - p)); for example,
		/// p=(0,0,0), q=(0,0,2) and plane (0,0,1,-1) give t = 1/2 and the point (0,0,1).
		/// </summary>
		private void intersections(Scene scene, VectorND plane, TetrahedronInfo tetrahedronInfo)
		{
			Point3D vector, dot, point;
			

			foreach (Line line in tetrahedronInfo.intersectionEdges )
			{
				IntersectionInfo iI;			

				point= (Point3D) scene.vertices[line.V1];	
				dot = (Point3D) scene.vertices[line.V2];
				vector=VectorOperations.subtraction(dot,point);

				double t = -(VectorOperations.dotProductMod(point,(PointND)plane)) / (VectorOperations.dotProduct(vector,(PointND)plane));
				
				Point3D intersection = new Point3D(point.X + vector.X * t ,point.Y + vector.Y * t, point.Z + vector.Z * t );
				

				iI=new IntersectionInfo();
				iI.connectedIntersections= new ArrayList();
				iI.line=line;
				// The info's index equals the point's position in intersectionCells because both
				// lists grow together.
				tetrahedronInfo.intersectionIndexes.Add( iI.index =scene.intersectionCells.Count );
				scene.intersectionCells.Add( intersection );
				scene.intersectionInfos.Add(iI);
				
				
			}
		}

		private bool linesHaveCommonPoint(Line line1, Line line2)
		{
			return ( line1.V1==line2.V1||line1.V1==line2.V2||line1.V2==line2.V1||line1.V2==line2.V2);
		}
		
		/// <summary>
		/// Two slice points of one tetrahedron are linked when their edges share a vertex. With
		/// three edges around a lone vertex, each point links to the other two; with a two-to-two
		/// split, the four edges form a cycle in which each point links to two others.
		/// makeTriangleFan walks this two-link shape.
		/// </summary>
		private void joins(Scene scene, TetrahedronInfo tetrahedronInfo)
		{
			
			IntersectionInfo iI1, iI2;
			foreach (int i1 in tetrahedronInfo.intersectionIndexes)
			{
				iI1=(IntersectionInfo) scene.intersectionInfos[i1];
				// Skips points that are already linked.
				if (iI1.connectedIntersections.Count<=0)
				{
					foreach (int i2 in tetrahedronInfo.intersectionIndexes)
					{
						if (i1!=i2)
						{
							iI2=(IntersectionInfo) scene.intersectionInfos[i2];
							if (linesHaveCommonPoint(iI1.line,iI2.line))
							{
								iI1.connectedIntersections.Add(iI2.index);
							}
						}
					}
				}
			}
		}
		public void intersectionsAndJoins (Scene scene, Candidates candidates, VectorND plane)
		{
			TetrahedronInfo tetrahedronInfo;
			foreach (int i in scene.candidates)
			{
				tetrahedronInfo=(TetrahedronInfo)scene.tetrahedronInfos[i ];
				intersections(scene ,plane ,tetrahedronInfo);
				joins(scene,tetrahedronInfo );
			}
		}



		/// <summary>
		/// Interpolates linearly along the edge by distance ratio, then clamps the result to the
		/// scene's intensity range. For example, end values 10 and 20 with the point 1 of 4 units
		/// from V1 give 12.5.
		/// </summary>
		public void intensitiesInIntersections(Scene scene)
		{
			
			Point3D p0, p1;
			double t0, t1, i,i0,i1;
			foreach (IntersectionInfo iI in scene.intersectionInfos)
			{
				p0=(Point3D) scene.vertices[iI.line.V1];
				p1=(Point3D) scene.vertices[iI.line.V2];
				i0=((Scalar) scene.intensities[iI.line.V1]).Value; 
				i1=((Scalar) scene.intensities[iI.line.V2]).Value; 
				t0= VectorOperations.distance((Point3D)scene.intersectionCells[iI.index],p0);
				t1= VectorOperations.distance(p1,p0);
				
				i = i0 + (i1 - i0)*t0/t1;

				if (i>scene.intensityMax)
				{
					scene.intensitiesCells.Add(new Scalar(scene.intensityMax));					
				}
				else
				{
					if (i<scene.intensityMin)
					{
						scene.intensitiesCells.Add(new Scalar(scene.intensityMin));
					}
					else
					{
						scene.intensitiesCells.Add(new Scalar(i));
					}
				}
			}
		}
	}
}
