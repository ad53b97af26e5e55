/*
 * Extracts an iso-surface from a 3D regular grid with Marching Cubes and outputs it as a triangle
 * mesh with per-point normals. Execute recomputes only when the inputs or the properties have
 * changed; otherwise it re-sends the cached mesh. ComputeIsoSurface runs three steps in order.
 * Initialize reads the grid attribute, the Min/Max/Distortion tags and the threshold to fix
 * isoValue. ExtractCubesFromDataGrid walks every cell, and GenerateTriangles classifies its
 * corners. GetIndex creates each edge point once and shares it between neighbouring cells through
 * a dictionary keyed on the edge's two grid indices. CreateOutput then copies the collected
 * points, normals and triangles into the mesh and drops the working buffers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Jaldefen.Mve.Core;
using Jaldefen.Mve.Visualization;
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Strings;
using MveInt = Jaldefen.Mve.Numerics.Integer;

namespace Jaldefen.Bradenor.Extractions
{
    /// <summary>
    /// Marching Cubes iso-surface extractor.
    /// 
    /// Generates large amount of triangles to render - use some module for triangle mesh
    /// simplification or another suitable post-processing.
    /// Module shall be used with 'VolLoader' module, which provides desired input data.
    /// </summary>
    [ModuleInfo("Karel Vzorek", "Marching Cubes iso-surface extractor.\n\nGenerates large amount of triangles to render - use some module for triangle mesh simplification or another suitable post-processing.\nModule shall be used with 'VolLoader' module, which provides desired input data.", IconName = "MC.ico", Category = "Bradenor")]
    [PortInfo("InRegGridND", "Input volumetric data.")]
	[PortInfo("Out", "Output data - triangle mesh.")]
    [PortInfo("InThreshold", "This value defines iso-surface threshold (in percents).\nNon-required input port.")]
    public class MarchingCubes: Module
    {
        #region private fields
        /// <summary>
        /// Corner classification of the current cell: bit n is set when corner p[n] lies below
        /// isoValue, so the value ranges from 0 to 255.
        /// </summary>
        int cubeIndex;        
        /// <summary>
        /// Number given to the next new edge point; it equals pts.Count during extraction and is
        /// reset to 0 in CreateOutput.
        /// </summary>
        private int hashIndex = 0;
        /// <summary>
        /// Grid lengths per axis, taken from the point attribute array and used both as loop bounds
        /// and for linear point indices.
        /// </summary>
        int[] size;
        
        double min = double.MaxValue;
        double max = double.MinValue;
        double threshold = 50; // In percents
        /// <summary>
        /// Value actually compared against the samples, derived in Initialize from threshold and
        /// the Min/Max tags.
        /// </summary>
        double isoValue; // From percents
        
        string pointAttributesName = "Values";
        string normalAttributeName = "Normal3D";
        
        /// <summary>
        /// Starts true so the first Execute always computes; each property setter sets it, and
        /// Initialize clears it.
        /// </summary>
        bool paramsChanged = true;
        /// <summary>
        /// Passed to Misc.Interpolate with every edge point; defaults to (1, 1, 1) when the grid
        /// has no Distortion tag.
        /// </summary>
        Point3D distortion;

        bool linearInterpolation = true;
        bool useThresholdAsIsoValue = false;

        /// <summary>
        /// The eight corners of the cell being processed, plus the cell whose z+1 face is reused
        /// for the next k step.
        /// </summary>
        Cube cube, previousCube;
        /// <summary>
        /// Interpolated points for the 12 edges of the current cell, indexed by edge number.
        /// </summary>
        Vertex[] vertList;
        /// <summary>
        /// Single reusable key object that GetIndex fills with the two grid indices of an edge
        /// before the dictionary lookup.
        /// </summary>
        Edge edge = new Edge();

        /// <summary>
        /// Unique edge points in creation order; a point's position in this list is the number that
        /// triangles refer to.
        /// </summary>
        List<Vertex> pts;
        List<Triangle> indices;
        /// <summary>
        /// For the current cell, maps each edge number 0..11 to the number of its point in pts;
        /// triTable entries index into it.
        /// </summary>
        int[] indexList; 
        /// <summary>
        /// Edge (pair of grid indices) to point number, so an edge shared by up to four cells
        /// yields one point instead of four.
        /// </summary>
        Dictionary<Edge, int> dict;

        RegGridND inData;
        MveArray data;

        /// <summary>
        /// Result of the last computation; kept after CreateOutput so Execute can re-send it
        /// unchanged.
        /// </summary>
        TriangleMesh mesh;
        UniformDataArray points, normals, triangles;
        #endregion //private fields

        /// <summary>
        /// Constructor.
        /// Inicialize ports.
        /// </summary>
        public MarchingCubes() 
        {
            //Initialize input ports
            AddInPort("InThreshold", typeof(MveInt), false);
            AddInPort("InRegGridND", typeof(RegGridND));

            //Initialize output ports
            AddOutPort("Out", typeof(TriangleMesh));
        }

        /// <summary>
        /// Set threshold value for iso-surface extraction.
        /// </summary>        
        [Description("Threshold of iso-surface value in percents. \nIf 'useThresholdAsIsoValue' flag is set to True, is this value directly used as iso value to be searched (used for implicit surfaces visualization).")]
        public double Threshold
        {
            get { return threshold; }
            set 
            {
                // Values outside 0..100 are not clamped but reset to the default, so 120 or -5
                // both become 50.
                if ((value >= 0)&&(value <= 100))
                {
                    threshold = value;
                    paramsChanged = true;
                }
                else
                {
                    threshold = 50;
                    paramsChanged = true;
                }
            }
        }        
		[Description("Interpolation type:\n  true = linear interpolation\n  false = center point.")]
		public bool LinearInterpolation
        {
            get { return linearInterpolation; }
            set { linearInterpolation = value; paramsChanged = true;}
        }
        /// <summary>
        /// Set the name of point attribute of input fro which TriangleMesh will be generate.
        /// Values are set to RegGridND as point attributes. 
        /// The default value is "Values", it is set a default the RegGridND point attribut name generated from "VoL".
        /// </summary>
		[Description("Set name of RegGridND point attributes. Default set to \"Values\"")]
        public string PointAttributeName
        {
            get { return pointAttributesName; }
            set 
            { 
                // Only the empty string is rejected; a null value passes this test and is stored.
                if (value == string.Empty)
                    throw new MveException(this, "Attribut property cannot be set to an empty string!");
                else
                    pointAttributesName = value;
                paramsChanged = true;
            }
        }
        /// <summary>
        /// TriangleMesh has 1 point attributes "Normal3D" , the name is here set.
        /// For lighting during rendering is need generating normal vectors.
        /// The default is "Normal3D" must not be changed with others. Watch out on setting!!!
        /// </summary>
        [Description("Set name of normals point attribute. Default set to \"Normal3D\"")]
        public string NormalAttributeName
        {
            get { return normalAttributeName; }
            set 
            {
                if (value == string.Empty)
                    throw new MveException(this, "Attribut property cannot be set to an empty string!");
                else
                    normalAttributeName = value;
                paramsChanged = true;
            }
        }
        /// <summary>
        /// Specifies whether to use input threshold as percentual value from min/max interval
        /// or directly as iso value.        
        /// </summary>
        [Description("Specifies whether to use input threshold as percentual value from min/max interval or directly as iso value.")]
        public bool UseThresholdAsIsoValue
        {
            get { return useThresholdAsIsoValue; }
            set { useThresholdAsIsoValue = value; paramsChanged = true; }
        }


        /// <summary>
        /// Overriten Execute() function.
        /// </summary>
        public override void Execute() 
        {
            ProgressInfo(0);
            // Nothing upstream or in the properties changed, so the mesh from the previous run is
            // sent again instead of recomputing.
            if (IsAllDataSame() && (!paramsChanged)) //if all input data are same and params not changed
                SetOutput("Out", mesh, true);
            else
            {                
                ComputeIsoSurface();

                SetOutput("Out", mesh);
            }
        }

        /// <summary>
        /// Assumption: data organization XYZ (3D)
        ///  cube.p0 = (x,   y,   z)
        ///  cube.p1 = (x+1, y,   z)
        ///  cube.p2 = (x+1, y,   z+1)
        ///  cube.p3 = (x,   y,   z+1)
        ///  cube.p4 = (x,   y+1, z)
        ///  cube.p5 = (x+1, y+1, z)
        ///  cube.p6 = (x+1, y+1, z+1)
        ///  cube.p7 = (x,   y+1, z+1)
        ///                  +---------+   0---------1
        ///                 /  \      /|   |\         |\
        ///                /    \    / |:  | \        | \
        ///               /   9  \  /  | 8 |   \      |  \
        ///              +---------+   |   +    \    |3  \
        ///               \ 7    /   \ 6   \     \   |    \
        ///               |  \ +..................4..+.....5  
        ///              11   \|      |      5 \    | 2   | 
        ///                 \  +---------+      \   |      |
        ///                 3    \     1|        \  |      |
        ///                      10 \  |          \ |      |
        ///                           \|            \|      |
        ///                            +---------+   6-----7        
        /// </summary>
        private void ComputeIsoSurface()
        {
            GC.Collect();
            Initialize();
            Console.Write("Marching Cubes\n Extracting iso-surfaces...");
            // Times only the cube walk, in milliseconds, for the console report.
            long t1 = Environment.TickCount;
            ExtractCubesFromDataGrid();
            Console.WriteLine(" {0} ms", Environment.TickCount - t1);
            Console.WriteLine("\n  Linear interp.: {0}\n  Threshold:      {1}%\n  Triangles:       {2}\n   Points:           {3}\n", linearInterpolation, threshold, indices.Count, pts.Count);
            CreateOutput();
        }

        private void Initialize()
        {
            // Cleared before computing, so the next Execute with unchanged inputs reuses the mesh
            // built now.
            paramsChanged = false;

            inData = (RegGridND)GetInput("InRegGridND");
            // The named point attribute must exist and be three-dimensional, because the cube walk
            // indexes it as data[i, j, k].
            data = inData.GetPointAttrs(pointAttributesName);
            size = data.Lengths;

            distortion = new Vector3D(1, 1, 1);
            previousCube = cube = new Cube(new Vertex[8]);
            vertList = new Vertex[12]; // intersection points 
            pts = new List<Vertex>();
            indices = new List<Triangle>();
            indexList = new int[12]; // point indices
            ProgressInfo(0);

            bool someMissingInput = false;

            // Min & Max exctraction
            if (inData.UserTags.ContainsKey("Min"))
                min = (double)(Scalar)inData.UserTags["Min"];
            else
            {
                // Without a Min tag the range is assumed to start at 0.
                min = 0;
                someMissingInput = true;
            }

            if (inData.UserTags.ContainsKey("Max"))
                max = (double)(Scalar)inData.UserTags["Max"];
            else
            {
                // Without a Max tag the range is assumed to end at 255, so the default threshold
                // of 50 then gives isoValue 127.5.
                max = 255;
                someMissingInput = true;
            }

            if (inData.UserTags.ContainsKey("Distortion"))
                distortion = (Point3D)inData.UserTags["Distortion"];
            else
            {
                distortion =  new Jaldefen.Mve.Visualization.Point3D(1, 1, 1);
                someMissingInput = true;
            }
            if(someMissingInput)
                Console.WriteLine("Attributes not set. For extraction used default values.");
            // threshold extraction  
            if(GetInput("InThreshold") != null)
                threshold = (int)(MveInt)GetInput("InThreshold");
            
            // In direct mode the threshold is the iso value itself; otherwise it is a percentage
            // of the Min..Max range, e.g. min 0, max 255, threshold 50 gives 0 + 255 * 0.5 =
            // 127.5.
            if(useThresholdAsIsoValue) 
                isoValue = threshold;
            else
                isoValue = min + (max - min) * (threshold/100);

            // Capacity is set to the number of grid points so the dictionary rarely has to grow
            // during the walk.
            dict = new Dictionary<Edge, int>(size[0] * size[1] * size[2]);
        }

        private void UpdateProgress(object sender, float percent)
        {
            ProgressInfo(percent);
        }
        
        private void ExtractCubesFromDataGrid()
        {
            // Each cell spans index i..i+1 on every axis, so the loops stop one short of the
            // length; lengths 4, 4, 4 give 3 * 3 * 3 = 27 cells.
            for (int i = 0; i < size[0] - 1; i++)
            {
                for (int j = 0; j < size[1] - 1; j++)
                {
                    for (int k = 0; k < size[2] - 1; k++) // process volume
                    {
                        // When stepping k by one, the previous cell's z+1 face (p3, p2, p7, p6)
                        // becomes this cell's z face (p0, p1, p4, p5), so only the four z+1
                        // corners are read from data. At i = 0 or j = 0 all eight corners are
                        // read.
                        if ((i > 0) && (j > 0) && (k > 0)) // we can use values from previous cube
                        {
                            cube.p[0] = previousCube.p[3];
                            cube.p[1] = previousCube.p[2];
                            cube.p[2].coords.X = i + 1;
                            cube.p[2].coords.Y = j;
                            cube.p[2].coords.Z = k + 1;
							cube.p[2].value = (double)(Scalar)data[i+1, j, k+1];
                            // Linear point index x + y * size[0] + z * size[0] * size[1]; for
                            // lengths 10, 20, 30 the point (2, 3, 4) gets 2 + 60 + 800 = 862.
                            // These indices form the Edge keys.
                            cube.p[2].index = ((i + 1)) + (j * size[0]) + ((k + 1) * (size[0] * size[1]));

                            cube.p[3].coords.X = i;
                            cube.p[3].coords.Y = j;
                            cube.p[3].coords.Z = k + 1;
							cube.p[3].value = (double)(Scalar)data[i, j, k+1];
                            cube.p[3].index = (i) + (j * size[0]) + ((k + 1) * (size[0] * size[1]));

                            cube.p[4] = previousCube.p[7];
                            cube.p[5] = previousCube.p[6];
                            cube.p[6].coords.X = i + 1;
                            cube.p[6].coords.Y = j + 1;
                            cube.p[6].coords.Z = k + 1;
							cube.p[6].value = (double)(Scalar)data[i+1, j+1, k+1];
                            cube.p[6].index = ((i + 1)) + ((j + 1) * size[0]) + ((k + 1) * (size[0] * size[1]));

                            cube.p[7].coords.X = i;
                            cube.p[7].coords.Y = j + 1;
                            cube.p[7].coords.Z = k + 1;
							cube.p[7].value = (double)(Scalar)data[i, j+1, k + 1];
                            cube.p[7].index = (i) + ((j + 1) * size[0]) + ((k + 1) * (size[0] * size[1]));
                        }
                        else // no point reusing
                        {
                            // p0
                            cube.p[0].coords.X = i;
                            cube.p[0].coords.Y = j;
                            cube.p[0].coords.Z = k;
							cube.p[0].value = (double)(Scalar)data[i, j, k];                            
                            cube.p[0].index = (i) + ((j) * size[0]) + ((k) * (size[0] * size[1]));

                            // p1
                            cube.p[1].coords.X = i + 1;
                            cube.p[1].coords.Y = j;
                            cube.p[1].coords.Z = k;
                            cube.p[1].value = (double)(Scalar)data[i + 1, j, k];
                            cube.p[1].index = ((i + 1)) + ((j) * size[0]) + ((k) * (size[0] * size[1]));

                            // p2
                            cube.p[2].coords.X = i + 1;
                            cube.p[2].coords.Y = j; 
                            cube.p[2].coords.Z = k + 1;
							cube.p[2].value = (double)(Scalar)data[i+1, j, k+1];
                            cube.p[2].index = ((i + 1)) + ((j) * size[0]) + ((k + 1) * (size[0] * size[1]));

                            // p3
                            cube.p[3].coords.X = i;
                            cube.p[3].coords.Y = j; 
                            cube.p[3].coords.Z = k + 1;
							cube.p[3].value = (double)(Scalar)data[i, j, k+1];
                            cube.p[3].index = (i) + ((j) * size[0]) + ((k + 1) * (size[0] * size[1]));

                            // p4
                            cube.p[4].coords.X = i;
                            cube.p[4].coords.Y = j + 1;
                            cube.p[4].coords.Z = k;
							cube.p[4].value = (double)(Scalar)data[i, j+1, k];
                            cube.p[4].index = (i) + ((j + 1) * size[0]) + ((k) * (size[0] * size[1]));

                            // p5                            
                            cube.p[5].coords.X = i + 1;
                            cube.p[5].coords.Y = j + 1;
                            cube.p[5].coords.Z = k;
							cube.p[5].value = (double)(Scalar)data[i+1, j+1, k];
                            cube.p[5].index = ((i + 1)) + ((j + 1) * size[0]) + ((k) * (size[0] * size[1]));

                            // p6
                            cube.p[6].coords.X = i + 1;
                            cube.p[6].coords.Y = j + 1;
                            cube.p[6].coords.Z = k + 1;
							cube.p[6].value = (double)(Scalar)data[i+1, j+1, k+1];
                            cube.p[6].index = ((i + 1)) + ((j + 1) * size[0]) + ((k + 1) * (size[0] * size[1]));

                            // p7                            
                            cube.p[7].coords.X = i;
                            cube.p[7].coords.Y = j + 1;
                            cube.p[7].coords.Z = k + 1;
							cube.p[7].value = (double)(Scalar)data[i, j+1, k+1];
                            cube.p[7].index = (i) + ((j + 1) * size[0]) + ((k + 1) * (size[0] * size[1]));
                        }

                        GenerateTriangles();
                    }
                }
                // Extraction covers the first 85 % of the reported progress; with size[0] = 100
                // and i = 49 it reports 0.49 * 0.85 = 0.4165.
                ProgressInfo(((float)i / size[0]) * 0.85f);
            }
        }

        private void GenerateTriangles()
        {
            // A corner counts as inside when its value is strictly below isoValue; for example,
            // only p0 and p6 below gives 1 | 64 = 65.
            cubeIndex = 0; // assume all of us are outside
            if (cube.p[0].value < isoValue)
                cubeIndex |= 1;
            if (cube.p[1].value < isoValue)
                cubeIndex |= 2;
            if (cube.p[2].value < isoValue)
                cubeIndex |= 4;
            if (cube.p[3].value < isoValue)
                cubeIndex |= 8;
            if (cube.p[4].value < isoValue)
                cubeIndex |= 16;
            if (cube.p[5].value < isoValue)
                cubeIndex |= 32;
            if (cube.p[6].value < isoValue)
                cubeIndex |= 64;
            if (cube.p[7].value < isoValue)
                cubeIndex |= 128;

            // no triangles => we can quit
            if (Misc.edgeTable[cubeIndex] == 0)
                return;

            // Normals are computed only for cells that produce triangles, and before GetIndex
            // hands these corners to Misc.Interpolate. The normal of each stored point ends up in
            // the output normals array.
            for (int i = 0; i < 8; i++)
                cube.p[i].normal = Misc.CalcNormal(cube.p[i], data, size);
            // remember for the next cube
            previousCube = cube;

            // construct the outgoing points
            // however, before, we need to check if we need to use already generated
            #region Outgoing points
            if ((Misc.edgeTable[cubeIndex] & 1)    != 0) // edge 0
            {   
                // The first argument is the edge number and the slot in indexList. Edges 0-3
                // circle p0-p1-p2-p3, edges 4-7 circle p4-p5-p6-p7, and edges 8-11 join p[n] with
                // p[n+4].
                GetIndex(0, cube.p[0], cube.p[1]);
            }
            if ((Misc.edgeTable[cubeIndex] & 2)    != 0) // edge 1
            {
                GetIndex(1, cube.p[1], cube.p[2]);
            }
            if ((Misc.edgeTable[cubeIndex] & 4)    != 0) // edge 2
            {
                GetIndex(2, cube.p[2], cube.p[3]);
            }
            if ((Misc.edgeTable[cubeIndex] & 8)    != 0) // edge 3
            {
                GetIndex(3, cube.p[3], cube.p[0]);
            }
            if ((Misc.edgeTable[cubeIndex] & 16)   != 0) // edge 4
            {
                GetIndex(4, cube.p[4], cube.p[5]);
            }
            if ((Misc.edgeTable[cubeIndex] & 32)   != 0) // edge 5
            {
                GetIndex(5, cube.p[5], cube.p[6]);
            }
            if ((Misc.edgeTable[cubeIndex] & 64)   != 0) // edge 6
            {
                GetIndex(6, cube.p[6], cube.p[7]);
            }
            if ((Misc.edgeTable[cubeIndex] & 128)  != 0) // edge 7
            {
                GetIndex(7, cube.p[7], cube.p[4]);
            }
            if ((Misc.edgeTable[cubeIndex] & 256)  != 0) // edge 8
            {
                GetIndex(8, cube.p[0], cube.p[4]);
            }
            if ((Misc.edgeTable[cubeIndex] & 512)  != 0) // edge 9
            {
                GetIndex(9, cube.p[1], cube.p[5]);
            }
            if ((Misc.edgeTable[cubeIndex] & 1024) != 0) // edge 10
            {
                GetIndex(10, cube.p[2], cube.p[6]);
            }
            if ((Misc.edgeTable[cubeIndex] & 2048) != 0) // edge 11
            {
                GetIndex(11, cube.p[3], cube.p[7]);
            }
			#endregion


            // create triangles
            for (int i = 0; Misc.triTable[cubeIndex, i] != -1; i += 3)
            {
                // Each triTable row lists edge numbers in groups of three, ending at -1. Each edge
                // is mapped through indexList to a shared point number, so triangles of
                // neighbouring cells reference the same points.
                indices.Add(new Triangle(
                    indexList[Misc.triTable[cubeIndex, i  ]], 
                    indexList[Misc.triTable[cubeIndex, i+1]],
				    indexList[Misc.triTable[cubeIndex, i+2]]));
            }
        }

        /// <summary>
        /// Finds index identical to index of "edge",
        /// or, if not exists, creates new key-value pair: "edge"-"hashIndex"
        /// </summary>        
        /// <param name="index">Position of the cube edge in the index list</param>
        /// <param name="a">First end point of the edge</param>
        /// <param name="b">Second end point of the edge</param>
        private void GetIndex(int index, Vertex a, Vertex b)
        {
            #region sorting p1 and p2 in edge
            // Only crossed edges get here, so one endpoint is below isoValue and the other is not;
            // their values differ. Putting the lower-valued index first gives the same key
            // whichever cell, and whichever corner order, visits the edge.
            if (a.value < b.value)
            {
                edge.p1 = a.index;
                edge.p2 = b.index;
            }
            else
            {
                edge.p1 = b.index;
                edge.p2 = a.index;
            }
            #endregion

            // An edge already met in a neighbouring cell returns its existing point number; -1
            // means it has not been seen yet.
            indexList[index] = FindPointIndex(edge);
            if (indexList[index] == -1) // point does not exists in pts chache, as we have no index
            {
                // The new point is created, registered under the edge key and appended to pts in
                // the same step, keeping the dictionary value equal to the point's position in
                // pts.
                vertList[index] = Misc.Interpolate(a, b, inData, isoValue, distortion, linearInterpolation);
                dict.Add(edge, hashIndex);                
                pts.Add(vertList[index]);

                // Because hashIndex equals pts.Count before the Add, the new point's number is
                // pts.Count - 1.
                indexList[index] = hashIndex;
                hashIndex++;
            }
        }

        /// <summary>
        /// Finds index identical to index of "edge", else returns -1
        /// </summary>
        /// <param name="edge">Key of dictionary</param>        
        private int FindPointIndex(Edge edge)
        {
            int val;
            // A single lookup; the -1 sentinel works because valid point numbers start at 0.
            if (dict.TryGetValue(edge, out val)) // returns index, if exists
                return val;
            return -1; // else returns -1
        }

        /// <summary>
        /// Creates output data.
        /// </summary>
        private void CreateOutput()
        {
            mesh = new TriangleMesh();
            points = new UniformDataArray(typeof(Jaldefen.Mve.Visualization.Point3D), pts.Count);

            // Output point i is pts[i], so the point numbers stored in triangles stay valid in the
            // mesh.
            for (int i = 0; i < pts.Count; i++)
            {
                // Set point
                points[new int[] { i }] = new Point3D(pts[i].coords.X, pts[i].coords.Y, pts[i].coords.Z);
            }
            mesh.Points = points;
            points = null;

            ProgressInfo(0.9f);

            // Normals use the same order as points, so normal i belongs to point i.
            normals = new UniformDataArray(typeof(Normal3D), pts.Count);
            for (int i = 0; i < pts.Count; i++) //create normals            
                normals[new int[] { i }] = new Normal3D(pts[i].normal.X, pts[i].normal.Y, pts[i].normal.Z);

            mesh.AddPointAttrs(normalAttributeName, normals);
            normals = null;

            ProgressInfo(0.95f);

            // Create Triangle MVE             
            triangles = new UniformDataArray(typeof(Triangle), indices.Count);
            // Triangles keep the pts numbers from GetIndex, which are now indices into
            // mesh.Points.
            for (int i = 0; i < indices.Count; i++)
            {
                triangles[new int[] { i }] = indices[i];                                
            }
            mesh.AddCells("Triangles", triangles);

            // Flush data
            triangles = null;
            // Working buffers are released once the mesh owns the data; mesh itself is kept for
            // reuse. hashIndex is zeroed so the next run numbers its points from 0 again.
            indices = null;
            vertList = null;
            inData = null;
            pts = null;
            indexList = null;
            hashIndex = 0;
            data = null;
            dict = null;
            GC.Collect();

            ProgressInfo(1.0f);
        }
    }
}
