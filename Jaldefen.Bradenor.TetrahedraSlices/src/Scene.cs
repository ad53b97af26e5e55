/*
 * Bundles the input mesh arrays with all per-slice working state. The constructor binds the
 * points, intensities, tetrahedra and neighbour arrays by attribute name and creates one
 * TetrahedronInfo per tetrahedron. furtherInitialization empties every per-slice list and clears
 * the visited flags so the same Scene can slice another plane. intensityMin and intensityMax are
 * left for the caller to fill.
 */
using System.Collections;

using Jaldefen.Mve.Core;
using Jaldefen.Mve.Visualization;

namespace Jaldefen.Bradenor.TetrahedraSlices
{
	public class Scene
	{
		public UniformDataArray vertices;
		public UniformDataArray intensities;
		public UniformDataArray tetrahedrons;
		/// <summary>
		/// For each tetrahedron, the indices of the tetrahedra across its faces, with -1 where
		/// there is none.
		/// </summary>
		public UniformDataArray neighbors;
		public ArrayList candidates;		
		/// <summary>
		/// Indexed in the same order as tetrahedrons.
		/// </summary>
		public ArrayList tetrahedronInfos;
		public ArrayList intersectionInfos;
		public ArrayList intersectionCells;
		public ArrayList intensitiesCells;
		public ArrayList triangleFanCells;
		public double intensityMin;
		public double intensityMax;

		public Scene(UnstrGrid inputGrid, string tetrahedronsName, string neighborsName, string valuesName)
		{
			this.vertices=inputGrid.Points;
			this.intensities=inputGrid.GetPointAttrs(valuesName);
			this.tetrahedrons=inputGrid.GetCells(tetrahedronsName);
			this.neighbors=inputGrid.GetCellAttrs(tetrahedronsName, neighborsName);

			this.intersectionCells=new ArrayList();
			this.intensitiesCells=new ArrayList();
			this.triangleFanCells=new ArrayList();

			this.candidates=new ArrayList();
			this.intersectionInfos=new ArrayList();
			
			this.tetrahedronInfos=new ArrayList();
			TetrahedronInfo tetrahedronInfo;
			for (int i=0;i<tetrahedrons.Lengths[0];i++)
			{
				tetrahedronInfo= new TetrahedronInfo();
				tetrahedronInfo.intersectionIndexes=new ArrayList();
				tetrahedronInfo.intersectionEdges=new ArrayList();
				tetrahedronInfo.visited=false;
				this.tetrahedronInfos.Add(tetrahedronInfo);
			}
		}
		
		public void furtherInitialization()
		{
			this.intersectionCells.Clear();
			this.intensitiesCells.Clear();
			this.triangleFanCells.Clear();
			this.candidates.Clear();
			this.intersectionInfos.Clear();

			foreach (TetrahedronInfo tetrahedronInfo in tetrahedronInfos)
			{
				tetrahedronInfo.intersectionIndexes.Clear();
				tetrahedronInfo.intersectionEdges.Clear();
				tetrahedronInfo.visited=false;
			}
		}
	}
}
