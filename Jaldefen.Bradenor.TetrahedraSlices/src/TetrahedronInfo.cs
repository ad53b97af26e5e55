/*
 * Per-tetrahedron slice state: crossing edges, their slice point indices and a visited flag.
 */
using System.Collections;

namespace Jaldefen.Bradenor.TetrahedraSlices
{
	public class TetrahedronInfo
	{
		public ArrayList intersectionEdges;

		public ArrayList intersectionIndexes;

		public bool visited;
	}
}
