/*
 * Holds one slice point: its index, the points linked to it, and the edge it crosses.
 */
using System.Collections;
using Jaldefen.Mve.Visualization;

namespace Jaldefen.Bradenor.TetrahedraSlices
{
	public class IntersectionInfo
	{
		public int index;

		public ArrayList connectedIntersections;

		public Line line;		
	}
}
