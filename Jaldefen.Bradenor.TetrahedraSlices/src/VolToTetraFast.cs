/*
 * Builds an unstructured tetrahedral mesh from a three-dimensional regular grid. When the input or
 * settings change, Execute reads the grid's point values and Tetrahedralization walks every grid
 * point in i, j, k order, adding one mesh point and one scalar per grid point. For each point that
 * is the low corner of a cube, cubeVertices and neighborCubes fill the shared vertices and
 * neighbors buffers, and DivideToTetrahedrons then reads both to add six tetrahedra and, if
 * Neighbors is on, their adjacency records. Points, cubes and tetrahedra are all appended in the
 * same nested order, so each list position equals the flat index the helpers compute.
 */
using System.Collections;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Visualization;
using Jaldefen.Mve.Numerics;
using System.ComponentModel;
using MveInt = Jaldefen.Mve.Numerics.Integer;

namespace Jaldefen.Bradenor.TetrahedraSlices
{
    /// <summary>
    /// Converts volumetric data directly to unstructured tetrahedra net.
    /// </summary>
    [PortInfo("input", "volumetric data")]
    [PortInfo("output", "unstructured tetrahedron mesh with/without neighbors")]
    [ModuleInfo("Jane Doe",
    "Converts volumetric data directly to unstructured tetrahedra net.",
    IconName = "V2T.ico", Category = "Jaldefen.Bradenor.TetrahedraSlices")]
    public class VolToTetraFast : Module
    {
        /// <summary>
        /// Name of the point attribute read from the input, and also the name the scalars are
        /// written under on the output.
        /// </summary>
        private string pointAttributesName = "Values";
        private RegGridND regGridND;
        private UnstrGrid unstrGrid;
        private MveArray values;
        private ArrayList valuesList;
        private ArrayList tetrahedrons;
        private ArrayList neighborLists;
        private ArrayList coordinates;
        /// <summary>
        /// Scratch buffer holding the eight flat point indices of the current cube; cubeVertices
        /// refills it before each DivideToTetrahedrons call.
        /// </summary>
        private MveInt[] vertices = new MveInt[8];
        private int[] sizes;
        /// <summary>
        /// Scratch buffer holding the six face-adjacent cube indices in the order +i, -i, +j, -j,
        /// +k, -k, with -1 at the volume border; neighborCubes writes it and DivideToTetrahedrons
        /// reads it.
        /// </summary>
        private int[] neighbors = new int[6];
        private bool neighborsBool = true;

        public VolToTetraFast()
        {
            AddInPort("input", typeof(RegGridND));
            AddOutPort("output", typeof(UnstrGrid));
        }

        #region Methods
        /// <summary>
        /// Turns on/off creating tetrahedron neighbors.
        /// </summary>
        [Category("Module Setup")]
        [System.ComponentModel.Description("Turns on/off creating tetrahedron neighbors.")]
        public bool Neighbors
        {
            get { return neighborsBool; }
            set { neighborsBool = value; }
        }
        #endregion

        /// <summary>
        /// Writes tetrahedrons to output UnstructuredTetrahedron data object.
        /// </summary> 
        public override void Execute()
        {
            // The mesh is rebuilt only when the input or the settings differ; otherwise the
            // unstrGrid built earlier is output again.
            if (!IsAllDataSame() || !IsAllUserSettingsSame())
            {
                regGridND = (RegGridND)GetInput("input");
                values = regGridND.GetPointAttrs(pointAttributesName);
                // sizes holds the point count per axis, and the code reads sizes[0] to sizes[2],
                // so the array must be three-dimensional.
                sizes = values.Lengths;
                Tetrahedralization();
            }
            SetOutput("output", unstrGrid, IsAllDataSame() && IsAllUserSettingsSame());
        }

        #region Internal methods
        /*
          maxi, maxj, maxk are cube limits
        */
        private void neighborCubes(int i, int j, int k, int maxi, int maxj, int maxk)
        {
            // Cube indices are flattened as k + j*maxk + i*maxj*maxk, the same order in which
            // Tetrahedralization increments cubeIndex. Example with cube counts 2, 3, 4 and cube
            // (1,2,3): its own index is 3+8+12=23, and -i gives 11. Both +i and +j give -1,
            // because i+1=2 and j+1=3 reach their limits.
            int _j = j * maxk;
            int _jplus1 = j * maxk + maxk;
            int _jminus1 = j * maxk - maxk;
            int _i = i * (maxj * maxk);
            int _iplus1 = i * (maxj * maxk) + (maxj * maxk);
            int _iminus1 = i * (maxj * maxk) - (maxj * maxk);
            if (i + 1 < maxi)
            {
                neighbors[0] = (k + _j + _iplus1);
            }
            else
            {
                neighbors[0] = (-1);
            }
            if (i - 1 >= 0)
            {
                neighbors[1] = (k + _j + _iminus1);
            }
            else
            {
                neighbors[1] = (-1);
            }

            if (j + 1 < maxj)
            {
                neighbors[2] = (k + _jplus1 + _i);
            }
            else
            {
                neighbors[2] = (-1);
            }
            if (j - 1 >= 0)
            {
                neighbors[3] = (k + _jminus1 + _i);
            }
            else
            {
                neighbors[3] = (-1);
            }

            if (k + 1 < maxk)
            {
                neighbors[4] = (k + 1 + _j + _i);
            }
            else
            {
                neighbors[4] = (-1);
            }
            if (k - 1 >= 0)
            {
                neighbors[5] = (k - 1 + _j + _i);
            }
            else
            {
                neighbors[5] = (-1);
            }
        }

        /*
          get vertex coordinates of cube
        */
        public void cubeVertices(int i, int j, int k, int maxi, int maxj, int maxk)
        {
            // A point's index is k + j*maxk + i*maxj*maxk with point counts as limits, matching
            // the order in which points are added. Vertices 0-3 lie at k and 4-7 at k+1, each
            // running (i,j), (i,j+1), (i+1,j+1), (i+1,j). Example with point counts 3, 4, 5 and
            // cube (0,0,0): 0, 5, 25, 20, 1, 6, 26, 21.
            int _layer = maxj * maxk;
            int _j = j * maxk;
            int _i = i * _layer;
            int _jplus1 = _j + maxk;
            int _iplus1 = _i + _layer;
            int _kplus1 = k + 1;

            vertices[0] = (MveInt)(k + _j + _i);
            vertices[1] = (MveInt)(k + _jplus1 + _i);
            vertices[2] = (MveInt)(k + _jplus1 + _iplus1);
            vertices[3] = (MveInt)(k + _j + _iplus1);

            vertices[4] = (MveInt)(_kplus1 + _j + _i);
            vertices[5] = (MveInt)(_kplus1 + _jplus1 + _i);
            vertices[6] = (MveInt)(_kplus1 + _jplus1 + _iplus1);
            vertices[7] = (MveInt)(_kplus1 + _j + _iplus1);
        }
        /*
          Divide one cube into 6 tetrahedrons(cyclic ordering)
          and compute their neighbor numbers into neighborLists
        */
        private void DivideToTetrahedrons(int[][] neighborCubesList,
            int[][] neighborTetrasList, int cubeIndex)
        {
            // All six tetrahedra share the diagonal from vertex 1 to vertex 7. neighborTetrasList
            // refers to them by their local order 0-5, and six are appended per cube, so the
            // global index of each is 6*cubeIndex plus its local number.
            tetrahedrons.Add(new Tetrahedron((int)vertices[4], (int)vertices[0],
                (int)vertices[7], (int)vertices[1]));
            tetrahedrons.Add(new Tetrahedron((int)vertices[0], (int)vertices[3],
                (int)vertices[7], (int)vertices[1]));
            tetrahedrons.Add(new Tetrahedron((int)vertices[3], (int)vertices[2],
                (int)vertices[7], (int)vertices[1]));
            tetrahedrons.Add(new Tetrahedron((int)vertices[1], (int)vertices[5],
                (int)vertices[7], (int)vertices[6]));
            tetrahedrons.Add(new Tetrahedron((int)vertices[2], (int)vertices[6],
                (int)vertices[7], (int)vertices[1]));
            tetrahedrons.Add(new Tetrahedron((int)vertices[1], (int)vertices[5],
                (int)vertices[7], (int)vertices[4]));

            if (neighborsBool)
            {
                //computes 4 neighbours for each of the 6 new tetrahedrons
                int cube;
                VertexNeighbor neighbor;

                for (int j = 0; j < 6; j++)
                {
                    cube = -1;
                    neighbor = new VertexNeighbor();
                    neighbor.Neighbours = new int[4];
                    // Slots 0 and 1 take a tetrahedron in a face-adjacent cube chosen through
                    // neighborCubesList, and slots 2 and 3 take siblings in the same cube. A
                    // border face gives -1. Example: tetrahedron 0 of cube 23 looks in directions
                    // 3 (-j) and 1 (-i) for local tetrahedra 3 and 2, and its siblings give
                    // 6*23+5=143 and 6*23+1=139.
                    for (int i = 0; i < 4; i++)
                    {
                        if (i < 2)
                            cube = neighbors[neighborCubesList[j][i]];
                        else
                            cube = cubeIndex;
                        if (cube > -1)
                        {
                            neighbor.Neighbours[i] = 6 * cube + neighborTetrasList[j][i];
                        }
                        else
                        {
                            neighbor.Neighbours[i] = -1;
                        }
                    }
                    // One record per tetrahedron, appended in the same order as the tetrahedra, so
                    // neighborLists stays index-aligned with tetrahedrons.
                    neighborLists.Add(neighbor);
                }
            }
        }

        /// <summary>
        /// Divides the input volume grid into tetrahedrons.
        /// </summary>
        private void Tetrahedralization()
        {

            // Each axis has one fewer cube than points, so an axis with fewer than two points
            // yields points but no cubes.
            int _sizel1 = sizes[0] - 1;
            int _sizem1 = sizes[1] - 1;
            int _sizen1 = sizes[2] - 1;

            int cubeIndex = 0;
            // For each local tetrahedron, the two entries are positions in the neighbors buffer,
            // that is, the directions of the cubes holding its outer face-neighbors.
            int[][] neighborCubes = new int[][] { 
                new int[] { 3, 1 },
                new int[] { 3, 5 },
                new int[] { 0, 5 }, 
                new int[] { 2, 4 },
                new int[] { 2, 0 }, 
                new int[] { 1, 4 } };

            // Local tetrahedron numbers for each neighbor slot: the first two lie in the cubes
            // chosen by neighborCubes, and the last two lie in the same cube.
            int[][] neighborTetras = new int[][] { 
                new int[] { 3, 2, 5, 1 },
                new int[] { 4, 5, 2, 0 },
                new int[] { 0, 3, 1, 4 },
                new int[] { 0, 2, 5, 4 },
                new int[] { 1, 5, 3, 2 },
                new int[] { 4, 1, 0, 3 }};

            // New lists are made on every run, so results from an earlier execution are not kept.
            unstrGrid = new UnstrGrid();
            coordinates = new ArrayList();
            valuesList = new ArrayList();
            tetrahedrons = new ArrayList();
            neighborLists = new ArrayList();

            for (int i = 0; i < sizes[0]; i++)
            {
                for (int j = 0; j < sizes[1]; j++)
                {
                    for (int k = 0; k < sizes[2]; k++)
                    {
                        // Points sit at their integer grid indices; the grid's spacing and origin
                        // are not read here.
                        coordinates.Add(new Point3D(i, j, k));
                        valuesList.Add((Scalar)values[new int[] { i, j, k }]);
                        //if i,j,k point is the lowest corner of a cube
                        if ((i < _sizel1) && (j < _sizem1) && (k < _sizen1))
                        {
                            //divide cube into 6 tetrahedrons and finds their neighbours
                            cubeVertices(i, j, k, sizes[0], sizes[1], sizes[2]);
                            //get numbers of neirbor cubes (into neighbours)
                            this.neighborCubes(i, j, k, _sizel1, _sizem1, _sizen1);
                            // cubeVertices and neighborCubes must both run first, because this
                            // call reads the vertices and neighbors buffers they fill.
                            // neighborCubes gets cube counts as limits, while cubeVertices gets
                            // point counts.
                            DivideToTetrahedrons(neighborCubes, neighborTetras, cubeIndex++);
                        }
                    }
                }
                // Progress climbs to 80% during the loop, one step per i slice; 100% is reported
                // only after the output arrays are assembled.
                ProgressInfo((float)i / (float)sizes[0] * 0.8f);
            }

            unstrGrid.Points = UniformDataArray.FromArrayList(typeof(Point3D
                ), coordinates);
            unstrGrid.AddPointAttrs(pointAttributesName, UniformDataArray.FromArrayList(
                typeof(Scalar), valuesList));
            unstrGrid.AddCells("Tetrahedrons", UniformDataArray.FromArrayList(typeof(Tetrahedron), tetrahedrons));

            // The Neighbors cell attribute is added only when enabled, the same flag that decided
            // whether neighborLists was filled.
            if (neighborsBool)
                unstrGrid.AddCellAttrs("Tetrahedrons", "Neighbors",
                    UniformDataArray.FromArrayList(typeof(VertexNeighbor), neighborLists));

            ProgressInfo(1.0f);
        }
        #endregion
    }
}
