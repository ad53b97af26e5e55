/*
 * Finds the tetrahedra a plane cuts and records, for each, the edges whose end vertices lie on
 * opposite sides. firstCandidate walks from tetrahedron 0 across face neighbours, moving each step
 * to the unvisited neighbour whose nearest vertex is closest to the plane, and steps back at dead
 * ends until some neighbour is cut. otherCandidates then spreads from that tetrahedron through cut
 * neighbours only. Results go to scene.candidates and to each TetrahedronInfo.intersectionEdges,
 * and the visited flags there stop tetrahedra from being tested twice, so those flags must be
 * reset between planes. The four-slot arrays are scratch space shared by every call, so one
 * instance serves one slice at a time.
 */
using System;
using System.Collections;
using Jaldefen.Mve;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Visualization;
using Jaldefen.Mve.Numerics;


namespace Jaldefen.Bradenor.TetrahedraSlices
{
	public class Candidates
	{
		// compute scalings in vertex, signs on edges and flags of vertex side
		double[] scalars=new double[4];
		int[] sign=new int[4];
		int[] indexes=new int[4];
		bool[] scalarBools=new bool[4];
		
		private bool tetrahedronVerticesOnDifferentSides(Scene scene, VectorND plane, Tetrahedron tetrahedron, TetrahedronInfo tetrahedronInfo)
		{
			indexes[0]=tetrahedron.V1;
			indexes[1]=tetrahedron.V2;
			indexes[2]=tetrahedron.V3;
			indexes[3]=tetrahedron.V4;
			
			for (int i=0;i<4;i++)
			{
				scalars[i] = VectorOperations.dotProductMod((Point3D)scene.vertices[indexes[i]],(PointND)plane);
				sign[i]=(Math.Sign(scalars[i]));
				// Zero counts as positive, so a vertex exactly on the plane joins the positive
				// side; a tetrahedron that only touches the plane at such vertices is not cut.
				if (sign[i]==0) sign[i]=1;
			}
			
			// Each of the six vertex pairs whose signs differ is a crossing edge: a one-to-three
			// split gives three edges, a two-to-two split gives four.
			for (int i=0;i<3;i++)
			{
				for (int j=(i+1);j<4;j++)
				{
					if (sign[i]!=sign[j])
					{
						tetrahedronInfo.intersectionEdges.Add(new Line(indexes[i],indexes[j]));
					}
				}
			}
			return tetrahedronInfo.intersectionEdges.Count>0;
		}

		/// <summary>
		/// Depth-first spread that uses toProcess as a stack. Only cut tetrahedra are pushed, so
		/// the search covers the cut region linked to the start tetrahedron through cut neighbours.
		/// A neighbour index of -1 means there is no tetrahedron across that face.
		/// </summary>
		private void otherCandidates (Scene scene, VectorND plane, int initialTetrahedronIndex)
		{
			ArrayList toProcess =new ArrayList();

			toProcess.Add(initialTetrahedronIndex);

			while (toProcess.Count > 0)
			{
				Tetrahedron tetrahedron;
				TetrahedronInfo tetrahedronInfo;
				int tetrahedronIndex=(int)toProcess[toProcess.Count-1];
				toProcess.RemoveAt(toProcess.Count-1);
				foreach (int index in ((VertexNeighbor)scene.neighbors[tetrahedronIndex]).Neighbours)
				{
					if (index != -1)
					{
						tetrahedron=(Tetrahedron)scene.tetrahedrons[index];
						tetrahedronInfo=(TetrahedronInfo)scene.tetrahedronInfos[index];
						if (!tetrahedronInfo.visited)
						{
							// Marked before the side test, so an uncut neighbour is never tested
							// again either.
							tetrahedronInfo.visited=true;
					
							if (tetrahedronVerticesOnDifferentSides(scene,plane,tetrahedron,tetrahedronInfo))
							{
								scene.candidates.Add(index);
								toProcess.Add(index);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs the same side test as tetrahedronVerticesOnDifferentSides and also returns the
		/// smallest point-to-plane distance of the four vertices, which firstCandidate uses to
		/// steer its walk. Example: plane (0,0,1,-1) and vertex (0,0,3) give a plane value of 2 and
		/// a distance of 2/1 = 2.
		/// </summary>
		private double tetrahedronDistance ( Scene scene, VectorND plane, int tetrahedronIndex)
		{
			//  Find minimal distance of plane from tetrahedron vertices. 
			//  If there is intersection, add tetrahedron to candidates
	        double minimalDistance = double.MaxValue;
			TetrahedronInfo tetrahedronInfo = (TetrahedronInfo)scene.tetrahedronInfos[tetrahedronIndex];
			Tetrahedron tetrahedron= (Tetrahedron) scene.tetrahedrons[tetrahedronIndex];
			
			indexes[0]=tetrahedron.V1;
			indexes[1]=tetrahedron.V2;
			indexes[2]=tetrahedron.V3;
			indexes[3]=tetrahedron.V4;

			for (int i=0; i<4; i++)
			{
				scalars[i] = VectorOperations.dotProductMod((Point3D)scene.vertices[indexes[i]],(PointND)plane);
				sign[i]=(Math.Sign(scalars[i]));
				if (sign[i]==0) sign[i]=1;
				minimalDistance= Math.Min(VectorOperations.distance(scalars[i],(PointND)plane),minimalDistance);
			}
			for (int i=0;i<3;i++)
			{
				for (int j=(i+1);j<4;j++)
				{
					if (sign[i]!=sign[j])
					{
						tetrahedronInfo.intersectionEdges.Add(new Line(indexes[i],indexes[j]));
					}
				}
			}
			if (tetrahedronInfo.intersectionEdges.Count>0)
			{
				scene.candidates.Add(tetrahedronIndex);
			}
			return minimalDistance;
		}

		/// <summary>
		/// Returns the first cut tetrahedron found, already marked visited and added to
		/// scene.candidates, or -1 once the walk has stepped all the way back with nothing left to
		/// try.
		/// </summary>
		private int firstCandidate(Scene scene, VectorND plane, int tetrahedronIndex)
		{
			VertexNeighbor vertexNeighbor;
			int candidate=0;
			double distance=double.MaxValue;
			double candidateDistance=0;
			ArrayList walk=new ArrayList();	// the tetrahedra walked from, to step back from a dead end

			while (scene.candidates.Count==0)
			{
				vertexNeighbor=(VertexNeighbor)scene.neighbors[tetrahedronIndex];
				distance=double.MaxValue;
				foreach (int neighbour in vertexNeighbor.Neighbours)
				{
					 if (neighbour != -1)
					 {
						candidateDistance = tetrahedronDistance(scene,plane,neighbour);

						// tetrahedronDistance has just added this neighbour to candidates, so it
						// is cut and the walk ends here.
						if (scene.candidates.Count>0)
						{
							((TetrahedronInfo)scene.tetrahedronInfos[neighbour]).visited=true;
							return neighbour;
						}

						// Because of <=, ties go to the later neighbour in the list.
						if (candidateDistance <= distance && !((TetrahedronInfo)scene.tetrahedronInfos[neighbour]).visited)
						{
							candidate=neighbour;
							distance=candidateDistance;
						}
					 }			
				 }
				// If no unvisited neighbour qualified, candidate still holds an earlier index that
				// is already marked visited.
				if (((TetrahedronInfo)scene.tetrahedronInfos[candidate]).visited)
				{
					// dead end: every neighbour is visited or missing, so step back along the walk
					if (walk.Count==0)
					{
						return -1;
					}
					tetrahedronIndex=(int)walk[walk.Count-1];
					walk.RemoveAt(walk.Count-1);
					continue;
				}
				walk.Add(tetrahedronIndex);
				 tetrahedronIndex=candidate;
				((TetrahedronInfo)scene.tetrahedronInfos[tetrahedronIndex]).visited=true;
			}
			// Reached only if scene.candidates was non-empty on entry; the start index is then
			// returned unchanged.
			return tetrahedronIndex;
		}
		
		/// <summary>
		/// Returns false when no cut tetrahedron is found. The search always starts its walk from
		/// tetrahedron 0.
		/// </summary>
		public bool candidatesAndIntersectionEdgesUnstructured(Scene scene, VectorND plane)
		{
			int firstTetrahedronIndex;
			if ((firstTetrahedronIndex = firstCandidate(scene,plane,0))==-1 )
			{
				return false;
			}
			otherCandidates(scene, plane, firstTetrahedronIndex);
			return true;
		}
	}
}
