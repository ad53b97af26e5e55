/*
 * Builds the output grid from a finished slice. The slice points become grid points, each cut
 * tetrahedron's ring of linked points becomes one TriangleFan cell, and the interpolated
 * intensities become point attributes. imagemap keeps the points on the plane, while graph25D
 * first pushes each point along the plane's normal coefficients by its intensity. Both expect
 * intersectionsAndJoins and intensitiesInIntersections to have run.
 */
using Jaldefen.Mve;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Visualization;
using Jaldefen.Mve.Numerics;


namespace Jaldefen.Bradenor.TetrahedraSlices
{
	internal class Output
	{
		/// <summary>
		/// The offset uses the raw first three plane coefficients, so its length scales with the
		/// normal's length; for example, normal (0,0,2) and intensity 3 move a point by 6 in z.
		/// </summary>
		private Point3D intensityToHeight(Point3D inputPoint, Scalar intensity, VectorND plane)
		{
			return new Point3D () { X=inputPoint.X + (plane[0]*(intensity.Value)), 
									Y=inputPoint.Y + (plane[1]*(intensity.Value)), 
									Z=inputPoint.Z + (plane[2]*(intensity.Value))};
		}

		/// <summary>
		/// Walks each candidate's ring from its first point, always taking the linked point it did
		/// not come from, until it returns to the start. On the first step previous is the start
		/// itself, so the walk takes link 0.
		/// </summary>
		private void makeTriangleFan( Scene scene , Candidates candidates )
		{
			TetrahedronInfo tetrahedronInfo;
			TriangleFan triangleFan;
			IntersectionInfo iI,previousIntersection, firstIntersection;

			foreach (int i in scene.candidates)
			{					
				tetrahedronInfo=(TetrahedronInfo) scene.tetrahedronInfos[i];
				iI=(IntersectionInfo) scene.intersectionInfos[(int)tetrahedronInfo.intersectionIndexes[0]];

				firstIntersection=previousIntersection=iI;
				triangleFan=new TriangleFan();

				do 
				{
					triangleFan.AddPoint(iI.index);
					if ((int)iI.connectedIntersections[0]!=previousIntersection.index)
					{
						previousIntersection=iI;
						iI=(IntersectionInfo) scene.intersectionInfos[(int)iI.connectedIntersections[0]];
					}
					else
					{
						previousIntersection=iI;
						iI=(IntersectionInfo) scene.intersectionInfos[(int)iI.connectedIntersections[1]];
					}
				}
				while (iI.index!=firstIntersection.index);
					
				scene.triangleFanCells.Add(triangleFan);		
			}
		}

		public UnstrGrid imagemap( Scene scene, Candidates candidates, string triangleFansName, string intensitiesName )
		{
			UnstrGrid output = new UnstrGrid();
			output.Points = UniformDataArray.FromArrayList(typeof(Point3D), scene.intersectionCells);
			makeTriangleFan(scene, candidates);
			output.AddCells(triangleFansName, UniformDataArray.FromArrayList(typeof(TriangleFan), scene.triangleFanCells));
			output.AddPointAttrs(intensitiesName, UniformDataArray.FromArrayList(typeof(Scalar), scene.intensitiesCells));
			return output;
		}

		public UnstrGrid graph25D( Scene scene, Candidates candidates, VectorND plane, string triangleFansName, string intensitiesName )
		{
			UnstrGrid output = new UnstrGrid();
			for (int i=0; i<scene.intersectionCells.Count;i++)
			{
				// Overwrites scene.intersectionCells in place, so the output grid gets the shifted
				// points.
				scene.intersectionCells[i] = intensityToHeight((Point3D)scene.intersectionCells[i], (Scalar)scene.intensitiesCells[i], plane);
			}
			output.Points = UniformDataArray.FromArrayList(typeof(Point3D), scene.intersectionCells);
			makeTriangleFan(scene, candidates);
			output.AddCells(triangleFansName, UniformDataArray.FromArrayList(typeof(TriangleFan), scene.triangleFanCells));
			output.AddPointAttrs(intensitiesName, UniformDataArray.FromArrayList(typeof(Scalar), scene.intensitiesCells));
			return output;
		}
	}
}
