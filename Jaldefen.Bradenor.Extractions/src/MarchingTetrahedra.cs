/*
 * Extracts an iso-surface as a triangle mesh from a regular 3D grid of point values. It splits
 * each grid cell into five or six tetrahedra and emits one or two triangles wherever a
 * tetrahedron's corners lie on both sides of the iso value. Execute calls ComputeIsoSurface, which
 * runs Initialize, then ExtractCubesFromDataGrid, then CreateOutput, in that order. The dictionary
 * dict, the lists pts and indices, and the counter hashIndex hold the state that links these
 * steps. Each crossed edge is keyed by its two grid indices, so neighbouring tetrahedra reuse the
 * same interpolated point instead of adding a duplicate.
 */
using System;
using System.Collections.Generic;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Visualization;
using MveInt = Jaldefen.Mve.Numerics.Integer;

namespace Jaldefen.Bradenor.Extractions {
	[PortInfo("InTetrahedra", "This value defines into how many tetrahedra wil be cube divided (5 or 6).\nNon-required input port.")]
	[PortInfo("InThreshold", "This value defines iso-surface threshold (in percents).\nNon-required input port.")]
	[PortInfo("InRegGridND", "Input volumetric data.")]
	[PortInfo("Out", "Output data - triangle mesh.")]
	[ModuleInfo("Alex Sample", "Marching Tetrahedra iso-surface extractor.\n\nGenerates very large amount of triangles to render - use some module for triangle mesh simplification or another suitable post-processing.\nModule shall be used with 'VolLoader' module, which provides desired input data.", IconName = "MT.ico", Category = "Bradenor")]
	public class MarchingTetrahedra : Jaldefen.Mve.Core.Module {
		/// <summary>
		/// Four-bit case code for the current tetrahedron: bits 1, 2, 4 and 8 are set when p0, p1,
		/// p2 and p3 lie below isoValue.
		/// </summary>
		private int tetraIndex;
		/// <summary>
		/// Set by every property setter and cleared in Initialize; while it is false and the inputs
		/// are unchanged, Execute reuses the cached mesh.
		/// </summary>
		private bool paramsChanged = true;
		private bool linearInterpolation = true;
		private int tetrahedra = 5;
		private int[] size;
		/// <summary>
		/// These start values are always overwritten in Initialize, either from the grid's
		/// "Min"/"Max" user tags or with 0 and 255.
		/// </summary>
		private double min = double.MaxValue;
		private double max = double.MinValue;
		
		private double isoValue;
		private double threshold = 50;
		private string pointAttributesName = "Values";
		private string normalAttributeName = "Normal3D";
		private bool useThresholdAsIsoValue = false;

		/// <summary>
		/// Per-axis scaling passed to Misc.Interpolate; it defaults to (1,1,1) when the grid has no
		/// "Distortion" tag.
		/// </summary>
		private Point3D distortion;
		/// <summary>
		/// Scratch objects reused for every lookup. GetIndex overwrites edge in place before each
		/// dictionary search.
		/// </summary>
		private Vertex vert = new Vertex();
		private Edge edge = new Edge();
		private Cube cube;
		private List<Face> triList;
		private List<Vertex> pts;
		/// <summary>
		/// Triangles as triples of indices into pts.
		/// </summary>
		private List<Triangle> indices;
		/// <summary>
		/// Index that the next new point will get. It must equal pts.Count, which is why
		/// CreateOutput resets it to 0 after the lists are released.
		/// </summary>
		private int hashIndex;
		/// <summary>
		/// Receives the three point indices of the triangle being built; GetIndex fills slot 0, 1
		/// or 2.
		/// </summary>
		private int[] indexList;

		private RegGridND inData;
		private MveArray data;
		private TriangleMesh mesh;
		private UniformDataArray points;
		private UniformDataArray normals;
		private UniformDataArray triangles;
		/// <summary>
		/// Maps a crossed grid edge to its point index in pts.
		/// </summary>
		private Dictionary<Edge, int> dict;

		/// <summary>
		/// Constructor.
		/// </summary>
		public MarchingTetrahedra() {
			// The threshold and tetrahedra ports are added with false, so they may be left
			// unconnected; Initialize checks them for null.
			AddInPort("InThreshold", typeof(MveInt), false);
			AddInPort("InTetrahedra", typeof(MveInt), false);
			AddInPort("InRegGridND", typeof(RegGridND));
			AddOutPort("Out", typeof(TriangleMesh));
		}

		#region Executing
		/// <summary>
		/// Execution method
		/// </summary>
		public override void Execute() {
			ProgressInfo(0);

			// If IsAllDataSame reports true and no property changed since the last run, the
			// previous mesh is sent again without recomputing.
			if (IsAllDataSame() && !paramsChanged) {
				SetOutput("Out", mesh, true);
			} else {
				ComputeIsoSurface();
				SetOutput("Out", mesh);
			}
		}

		/// <summary>
		/// Main body of the algorithm which computes iso-surface from data VectorSet.
		/// </summary>
		private void ComputeIsoSurface() {
			System.GC.Collect();

			Initialize();

			Console.Write("Marching Tetrahedra {0}\n Extracting iso-surfaces...", tetrahedra);
			long t0 = Environment.TickCount;
			ExtractCubesFromDataGrid();
			Console.WriteLine(" {0} ms", Environment.TickCount - t0);
			Console.WriteLine("\n  Linear interp.: {0}\n  Threshold:      {1}%\n  Triangles:       {2}\n   Points:           {3}\n", linearInterpolation, threshold, this.indices.Count, this.pts.Count);
            
			// CreateOutput nulls indices and pts, so the statistics line above must run before it.
			CreateOutput();
		}
		#endregion

		/// <summary>
		/// Threshold of iso-surface value in percents.
		/// </summary>
		[System.ComponentModel.Description("Threshold of iso-surface value in percents. If this value is set to 0, it means directly iso value to be searched (used for implicit surfaces visualization).")]
		public double Threshold {
			get { return threshold; }
			// Values outside 0–100 are not rejected; they reset the threshold to 50.
			set {
				if (value < 0 || value > 100) {
					threshold = 50;
					paramsChanged = true;
				} else {
					threshold = value; paramsChanged = true;
				}
			}
		}

		/// <summary>
		/// Defines into how many tetrahedra is each voxel divided.
		/// </summary>
		[System.ComponentModel.Description("Defines into how many tetrahedra is each voxel divided.")]
		public int Tetrahedra {
			get { return tetrahedra; }
			// Any value other than 5 or 6 is silently ignored and the current count stays.
			set { 
				if ((value == 5) || (value == 6)) {
					tetrahedra = value; 
					paramsChanged = true; 
				}
			}
		}

		/// <summary>
		/// Interpolation type:
		///   true = linear interpolation
		///   false = center point 
		/// </summary>
		[System.ComponentModel.Description("Interpolation type:\n  true = linear interpolation\n  false = center point.")]
		public bool LinearInterpolation {
			get { return linearInterpolation; }
			set { linearInterpolation = value; paramsChanged = true; }
		}

		/// <summary>
		/// Gets or sets name of RegGridND point attributes.
		/// </summary>
		/// <exception cref="Jaldefen.Mve.Core.MveException">I´ts thrown if empty string be the value.</exception>
		[System.ComponentModel.Description("Set name of RegGridND point attributes. Default set to \"Values\"")]        
		public string PointAttributeName {
			get { return pointAttributesName; }
			set {
				// Only the empty string is rejected; null passes this check.
				if (value == String.Empty) throw new MveException(this, "Attribut property cannot be set to an empty string!");
				pointAttributesName = value; paramsChanged = true;
			}
		}

		/// <summary>
		/// Gets or sets name of normals point attribute.
		/// </summary>
		/// <exception cref="Jaldefen.Mve.Core.MveException">I´ts thrown if empty string be the value.</exception>
		[System.ComponentModel.Description("Set name of normals point attribute. Default set to \"Normal3D\"")]        
		public string NormalAttributeName {
			get { return normalAttributeName; }
			set {
				if (value == String.Empty) throw new MveException(this, "Attribut property cannot be set to an empty string!");
				normalAttributeName = value; paramsChanged = true;
			}
		}

		/// <summary>
		/// Specifies whether to use input threshold as percentual value from min/max interval or directly as iso value.
		/// </summary>
		[System.ComponentModel.Description("Specifies whether to use input threshold as percentual value from min/max interval or directly as iso value.")]
		public bool UseThresholdAsIsoValue {
			get { return useThresholdAsIsoValue; }
			set { useThresholdAsIsoValue = value; paramsChanged = true; }
		}

		#region Private methods
		private void Initialize() {
			// Cleared first, so any property change made during this run triggers a recompute next
			// time.
			paramsChanged = false;
            inData = (RegGridND)GetInput("InRegGridND");
            data = inData.GetPointAttrs(pointAttributesName);
			size = data.Lengths;
			distortion = (Point3D)new Vector3D(1, 1, 1);

			cube = new Cube(new Vertex[8]);
			triList = new List<Face>();
			pts = new List<Vertex>();
			indices = new List<Triangle>();
			indexList = new int[3];

			ProgressInfo(0);

			// Stays true only if all three of Min, Max and Distortion were found as user tags;
			// otherwise a console notice is printed.
			bool wasAllAttrSet = true;
			if(inData.UserTags.ContainsKey("Min")) min = (Scalar)inData.UserTags["Min"];
			else {
				min = 0.0;
				wasAllAttrSet = false;
			}

			if(inData.UserTags.ContainsKey("Max")) max = (Scalar)inData.UserTags["Max"];
			else {
				max = 255;
				wasAllAttrSet = false;
			}

			if(inData.UserTags.ContainsKey("Distortion")) distortion = (Point3D)inData.UserTags["Distortion"];
            else {
                distortion = (Point3D)new Vector3D(1, 1, 1);
                wasAllAttrSet = false;
            }

			if(!wasAllAttrSet) Console.WriteLine("Attributes not set. For extraction used default values.");

			if(GetInput("InTetrahedra") != null ) {
				// A connected port overrides the Tetrahedra property, but only with 5 or 6.
				if ((MveInt)GetInput("InTetrahedra") == 5 || (MveInt)GetInput("InTetrahedra") == 6) tetrahedra = (MveInt)GetInput("InTetrahedra");
			}

			// The port value is written to the field directly, so the setter's 0–100 check does
			// not apply to it.
			if(GetInput("InThreshold") != null) threshold = (MveInt)GetInput("InThreshold");
			
            // In percent mode, threshold 50 with min 0 and max 255 gives 0 + 255 × 0.5 = 127.5.
            if(useThresholdAsIsoValue) isoValue = threshold;
            else isoValue = (min + (max - min) * (threshold / 100.0));
			// Capacity is the number of grid points, given as a size hint only.
			dict = new Dictionary<Edge, int>(size[0] * size[1] * size[2]);
		}

		#region Marching tetrahedra algorithm
		private void UpdateProgress(Object sender, float percent) {
			ProgressInfo(percent);
		}

		/// <summary>
		/// Visits every cell whose lower corner (i,j,k) has i+1, j+1 and k+1 still inside the grid,
		/// so a 10×10×10 grid has 9×9×9 cells.
		/// </summary>
		private void ExtractCubesFromDataGrid() {
			for(int i = 0; i < this.size[0] - 1; i++) {
				for(int j = 0; j < this.size[1] - 1; j++) {
					for(int k = 0; k < this.size[2] - 1; k++) {
						// Corners 0–3 form the y=j face and corners 4–7 the y=j+1 face. Each index
						// flattens the grid with x fastest: with size 10×10×10, point (1,2,3) gets
						// 1 + 2·10 + 3·100 = 321.
						cube.p[0].coords.X = i; cube.p[0].coords.Y = j; cube.p[0].coords.Z = k; cube.p[0].value = (Scalar)this.data[i, j, k]; cube.p[0].index = i + j * size[0] + k * size[0] * size[1];
						cube.p[1].coords.X = i + 1; cube.p[1].coords.Y = j; cube.p[1].coords.Z = k; cube.p[1].value = (Scalar)this.data[i + 1, j, k]; cube.p[1].index = i + 1 + j * size[0] + k * size[0] * size[1];
						cube.p[2].coords.X = i + 1; cube.p[2].coords.Y = j; cube.p[2].coords.Z = k + 1; cube.p[2].value = (Scalar)this.data[i + 1, j, k + 1]; cube.p[2].index = i + 1 + j * size[0] + (k + 1) * size[0] * size[1];
						cube.p[3].coords.X = i; cube.p[3].coords.Y = j; cube.p[3].coords.Z = k + 1; cube.p[3].value = (Scalar)this.data[i, j, k + 1]; cube.p[3].index = i + j * size[0] + (k + 1) * size[0] * size[1];
						cube.p[4].coords.X = i; cube.p[4].coords.Y = j + 1; cube.p[4].coords.Z = k; cube.p[4].value = (Scalar)this.data[i, j + 1, k]; cube.p[4].index = i + (j + 1) * size[0] + k * size[0] * size[1];
						cube.p[5].coords.X = i + 1; cube.p[5].coords.Y = j + 1; cube.p[5].coords.Z = k; cube.p[5].value = (Scalar)this.data[i + 1, j + 1, k]; cube.p[5].index = i + 1 + (j + 1) * size[0] + k * size[0] * size[1];
						cube.p[6].coords.X = i + 1; cube.p[6].coords.Y = j + 1; cube.p[6].coords.Z = k + 1; cube.p[6].value = (Scalar)this.data[i + 1, j + 1, k + 1]; cube.p[6].index = i + 1 + (j + 1) * size[0] + (k + 1) * size[0] * size[1];
						cube.p[7].coords.X = i; cube.p[7].coords.Y = j + 1; cube.p[7].coords.Z = k + 1; cube.p[7].value = (Scalar)this.data[i, j + 1, k + 1]; cube.p[7].index = i + (j + 1) * size[0] + (k + 1) * size[0] * size[1];

						// Six tetrahedra per cell: the same split is used for every cell.
						if(tetrahedra == 6) {
							GenerateTriangles(cube.p[1], cube.p[2], cube.p[4], cube.p[6]);
							GenerateTriangles(cube.p[0], cube.p[2], cube.p[4], cube.p[7]);
							GenerateTriangles(cube.p[0], cube.p[1], cube.p[2], cube.p[4]);
							GenerateTriangles(cube.p[2], cube.p[4], cube.p[6], cube.p[7]);
							GenerateTriangles(cube.p[0], cube.p[2], cube.p[3], cube.p[7]);
							GenerateTriangles(cube.p[1], cube.p[4], cube.p[5], cube.p[6]);
						} else if(tetrahedra == 5) {
							// The five-tetrahedron split alternates by the parity of i+j+k, so
							// neighbouring cells use mirrored splits. Each split has four corner
							// tetrahedra around one central one.
							if((i + j + k) % 2 != 0) {
								GenerateTriangles(cube.p[0], cube.p[1], cube.p[3], cube.p[4]);
								GenerateTriangles(cube.p[5], cube.p[1], cube.p[4], cube.p[6]);
								GenerateTriangles(cube.p[1], cube.p[4], cube.p[6], cube.p[3]);
								GenerateTriangles(cube.p[2], cube.p[1], cube.p[6], cube.p[3]);
								GenerateTriangles(cube.p[7], cube.p[3], cube.p[6], cube.p[4]);
							} else {
								GenerateTriangles(cube.p[4], cube.p[0], cube.p[7], cube.p[5]);
								GenerateTriangles(cube.p[1], cube.p[2], cube.p[0], cube.p[5]);
								GenerateTriangles(cube.p[0], cube.p[2], cube.p[7], cube.p[5]);
								GenerateTriangles(cube.p[6], cube.p[2], cube.p[5], cube.p[7]);
								GenerateTriangles(cube.p[3], cube.p[0], cube.p[2], cube.p[7]);
							}
						}
					}
				}
				// Extraction reports progress up to just below 0.85. CreateOutput then reports
				// 0.9, 0.95 and 1.
				ProgressInfo((float)i / (float)size[0] * 0.85f);
			}
		}

		/// <summary>
		/// Classifies one tetrahedron against isoValue and adds zero, one or two triangles. A case
		/// code and its bitwise complement (1 and 14, 3 and 12, and so on) give the same crossing,
		/// so each pair shares one branch.
		/// </summary>
		private void GenerateTriangles(Vertex p0, Vertex p1, Vertex p2, Vertex p3) {
			this.tetraIndex = 0;
			if(p0.value < isoValue) this.tetraIndex |= 1;
			if(p1.value < isoValue) this.tetraIndex |= 2;
			if(p2.value < isoValue) this.tetraIndex |= 4;
			if(p3.value < isoValue) this.tetraIndex |= 8;
			// All corners below (15) or none below (0) means no crossing in this tetrahedron.
			if(tetraIndex == 0 || tetraIndex == 15) return;
			
            // Normals are written onto the shared cube corners before any GetIndex call, so they
            // are in place when Misc.Interpolate receives two corners.
            p0.normal = Misc.CalcNormal(p0, data, size);
            p1.normal = Misc.CalcNormal(p1, data, size);
            p2.normal = Misc.CalcNormal(p2, data, size);
            p3.normal = Misc.CalcNormal(p3, data, size);
			
            // In the single-corner cases, that corner is the first argument of each GetIndex call,
            // paired with each of the other three corners.
            switch(this.tetraIndex) {
				case 1:
				case 14:
					GetIndex(0, p0, p1);
					
                    GetIndex(1, p0, p2);
					
                    GetIndex(2, p0, p3);
					
                    indices.Add(new Triangle(indexList[0], indexList[1], indexList[2]));
					break;
				case 2:
				case 13:
					GetIndex(0, p1, p0);
					GetIndex(1, p1, p2);
					GetIndex(2, p1, p3);
					indices.Add(new Triangle(indexList[0], indexList[1], indexList[2]));
                    
					break;
				case 4:
				case 11:
					GetIndex(0, p2, p0);
					GetIndex(1, p2, p1);
					GetIndex(2, p2, p3);
					indices.Add(new Triangle(indexList[0], indexList[1], indexList[2]));
					break;
				case 7:
				case 8:
					GetIndex(0, p3, p0);
					GetIndex(1, p3, p1);
					GetIndex(2, p3, p2);
					indices.Add(new Triangle(indexList[0], indexList[1], indexList[2]));
					break;
				// Here p0 and p1 are on one side and p2 and p3 on the other. Four edges are
				// crossed, so the quad is split into two triangles sharing the p0–p3 and p1–p2
				// points.
				case 3:
				case 12:
					GetIndex(0, p1, p2);
					GetIndex(1, p0, p3);
					GetIndex(2, p0, p2);
					indices.Add(new Triangle(indexList[0], indexList[1], indexList[2]));

					GetIndex(0, p0, p3);
					GetIndex(1, p1, p2);
					GetIndex(2, p1, p3);
					indices.Add(new Triangle(indexList[0], indexList[1], indexList[2]));
					break;
				// p0 and p2 are on one side; the crossed edges are p0–p1, p0–p3, p2–p1 and p2–p3,
				// split along p0–p3 and p2–p1.
				case 5:
				case 10:
					GetIndex(0, p0, p3);
					GetIndex(1, p2, p1);
					GetIndex(2, p0, p1);
					indices.Add(new Triangle(indexList[0], indexList[1], indexList[2]));

					GetIndex(0, p0, p3);
					GetIndex(1, p2, p1);
					GetIndex(2, p2, p3);
					indices.Add(new Triangle(indexList[0], indexList[1], indexList[2]));
					break;				
				// p0 and p3 are on one side; the crossed edges are p0–p1, p0–p2, p3–p1 and p3–p2,
				// split along p0–p2 and p3–p1.
				case 6:
				case 9:
					GetIndex(0, p0, p2);
					GetIndex(1, p3, p1);
					GetIndex(2, p0, p1);
					indices.Add(new Triangle(indexList[0], indexList[1], indexList[2]));

					GetIndex(0, p0, p2);
					GetIndex(1, p3, p1);
					GetIndex(2, p3, p2);
					indices.Add(new Triangle(indexList[0], indexList[1], indexList[2]));
					break;
			}
		}

		/// <summary>
		/// Orders the edge key by corner value, lower first. A crossed edge always has one value
		/// below isoValue and one at or above it, so both tetrahedra that share the edge build the
		/// same key whatever argument order they use. If the key is new, the point is interpolated,
		/// appended to pts and recorded in dict under index hashIndex.
		/// </summary>
		private void GetIndex(int index, Vertex a, Vertex b) {
			if(a.value < b.value) {
				edge.p1 = a.index;
				edge.p2 = b.index;
			} else {
				edge.p1 = b.index;
				edge.p2 = a.index;
			} 
			
			indexList[index] = FindPointIndex(edge);

			// -1 means the edge has not been seen; all valid indices are 0 or greater.
			if(indexList[index] == -1) {
				vert = Misc.Interpolate(a, b, this.inData, this.isoValue, this.distortion, this.linearInterpolation);
				
				dict.Add(edge, hashIndex);
				pts.Add(vert);
				indexList[index] = hashIndex;
				hashIndex++;
			} 
		}

		/// <summary>
		/// Returns the stored point index for the edge, or -1 if none.
		/// </summary>
		private int FindPointIndex(Edge edge) {
			int value;
			if(dict.TryGetValue(edge, out value)) return value;
			else return -1;
		}
		#endregion

		#region Output
		/// <summary>
		/// Copies pts into points and normals, and indices into a "Triangles" cell array. It then
		/// drops every working list, the input and the dictionary, so a new run must start from
		/// Initialize.
		/// </summary>
		private void CreateOutput() {
			int i, j, k;
			mesh = new TriangleMesh();
			
			points = new UniformDataArray(typeof(Point3D), pts.Count);
			for(i = 0; i < pts.Count; i++) points[new int[] { i }] = new Point3D(pts[i].coords.X, pts[i].coords.Y, pts[i].coords.Z);
			mesh.Points = points;
			points = null;
			ProgressInfo(0.9f);

			normals = new UniformDataArray(typeof(Normal3D), pts.Count);
			for(j = 0; j < pts.Count; j++) normals[new int[] { j }] = new Normal3D(pts[j].normal.X, pts[j].normal.Y, pts[j].normal.Z); 
			mesh.AddPointAttrs(normalAttributeName, normals);
			normals = null;
			ProgressInfo(0.95f);

			triangles = new UniformDataArray(typeof(Triangle), indices.Count);
			for(k = 0; k < indices.Count; k++) triangles[new int[] { k }] = indices[k];
			mesh.AddCells("Triangles", triangles); 
			triangles = null;
			indices = null;

			triList = null;
			inData = null;
			pts = null;
			indexList = null;
			// Reset so the next extraction numbers its points from 0 again, matching the new empty
			// pts list.
			hashIndex = 0;
			data = null;
			dict = null;
			
			System.GC.Collect();

			ProgressInfo(1);
		}
		#endregion

		#endregion
	}
}
