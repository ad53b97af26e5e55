/*
 * A pipeline module that slices a tetrahedral mesh with the plane ax + by + cz + d = 0, given as
 * four coefficients, and outputs triangle fans carrying interpolated intensities. Execute rebuilds
 * everything when the input grid changes, reruns the slice on the kept Scene when only the plane
 * or a setting changes, and otherwise resends the previous grid. computation runs the stages in a
 * fixed order: find the cut tetrahedra, build and link slice points, interpolate intensities, then
 * assemble the grid. The attribute names and the Graph flag all set parameterChanged, which makes
 * the next Execute rebuild the Scene.
 */
using System;
using System.ComponentModel;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Visualization;
using Jaldefen.Mve.Numerics;


namespace Jaldefen.Bradenor.TetrahedraSlices
{
	[ModuleInfo( "Alex Sample", "Slices unstructured tetrahedron data.", IconName="US.ico",
		Category="Jaldefen.Bradenor.TetrahedraSlices")]
	[PortInfo( "inputVector", "4 parameters of explicit plane equation")]	
	[PortInfo( "input", "unstructured tetrahedron mesh with neighbors")]	
	[PortInfo( "output", "triangleFans based on points with intensities")]	
	public class UnstructuredSlicer: Jaldefen.Mve.Core.Module
	{
		private Scene scene;
		private Candidates candidates;

		private UnstrGrid inputGrid;
		private UnstrGrid outputGrid;

		private string tetrahedronsName="Tetrahedrons";
		private string neighborsName="Neighbors";
		private string valuesName="Values";
		private string triangleFansName="TriangleFans";
		private string intensitiesName="Intensities";

		private Intersections intersections;
		private Output output;
		
		private bool graph;
		/// <summary>
		/// Set by every property setter and cleared after a recompute.
		/// </summary>
		private bool parameterChanged;
		
		private VectorND plane;

		[Description("Graph/Imagemap")]
		[Category("Module Setup")]
		public bool Graph
		{
			get
			{
				return this.graph;
			}
			set
			{
				this.graph=value;
				this.parameterChanged=true;
			}
		}

		[Description("Input tetrahedrons name")]
		[Category("Input Strings")]
		public string InputTetrahedronsName
		{
			get
			{
				return this.tetrahedronsName;
			}
			set
			{
				if (value == null)
					throw new MveException(this, "Null passed as an attribute name.");
				this.tetrahedronsName = value;
				this.parameterChanged=true;
			}
		}

		[Description("Input neighbors name")]
		[Category("Input Strings")]
		public string NeighborsName
		{
			get
			{
				return this.neighborsName;
			}
			set
			{
				if (value == null)
					throw new MveException(this, "Null passed as an attribute name.");
				this.neighborsName = value;
				this.parameterChanged=true;
			}
		}

		[Description("Input values name")]
		[Category("Input Strings")]
		public string ValuesName
		{
			get
			{
				return this.valuesName;
			}
			set
			{
				if (value == null)
					throw new MveException(this, "Null passed as an attribute name.");
				this.valuesName = value;
				this.parameterChanged=true;
			}
		}

		[Description("Output triangle fan´s name")]
		[Category("Output Strings")]
		public string TriangleFansName
		{
			get
			{
				return this.triangleFansName;
			}
			set
			{
				if (value == null)
					throw new MveException(this, "Null passed as an attribute name.");
				this.triangleFansName = value;
				this.parameterChanged=true;
			}
		}

		[Description("Output intensities name")]
		[Category("Output Strings")]
		public string IntensitiesName
		{
			get
			{
				return this.intensitiesName;
			}
			set
			{
				if (value == null)
					throw new MveException(this, "Null passed as an attribute name.");
				this.intensitiesName = value;
				this.parameterChanged=true;
			}
		}

		public UnstructuredSlicer()
		{
			this.AddInPort("input", typeof(UnstrGrid));
			this.AddInPort("inputVector", typeof(VectorND));
			this.AddOutPort("output", typeof(UnstrGrid));
		}
		
		/// <summary>
		/// With no intensities, the range stays at MaxValue and MinValue.
		/// </summary>
		private void determineMarginalIntensities()
		{
			scene.intensityMin=double.MaxValue;
			scene.intensityMax=double.MinValue;
			
			foreach (Scalar intensity in scene.intensities)
			{
				scene.intensityMin=Math.Min(intensity.Value, scene.intensityMin);
				scene.intensityMax=Math.Max(intensity.Value, scene.intensityMax);
			}
		}

		private void computation()
		{
			candidates.candidatesAndIntersectionEdgesUnstructured(scene,plane);
			this.ProgressInfo(0.4f);

			// Decides by the candidate list, not by the boolean the search returns.
			if (scene.candidates.Count>0)
			{
				intersections.intersectionsAndJoins(scene,candidates, plane);
				this.ProgressInfo(0.8f);

				intersections.intensitiesInIntersections(scene);
				this.ProgressInfo(0.9f);

				this.outputGrid=(graph) ? output.graph25D( scene, candidates, plane, triangleFansName, intensitiesName ) 
										: output.imagemap( scene, candidates, triangleFansName, intensitiesName );
			}
			else
				this.outputGrid=new UnstrGrid(); // the plane cuts nothing: an empty grid
			this.ProgressInfo(1.0f);
		}
		
		/// <summary>
		/// Compares all four coefficients exactly, so any difference, however small, forces a
		/// recompute.
		/// </summary>
		private bool isPlaneTheSame(VectorND plane1, VectorND plane2)
		{
			for (int i=0; i<4; i++)
			{
				if (plane1[i]!=plane2[i]) return false;
			}
			return true;
		}

		public override void Execute()
		{
			this.ProgressInfo(0.0f);
	
			if (!this.IsDataSame("input"))
			{
				// Cleared here because the full rebuild below already uses the current settings.
				this.parameterChanged=false;

				// The copy is what later reruns slice while the input stays unchanged.
				this.inputGrid = (UnstrGrid)((UnstrGrid)GetInput("input")).DeepCopy();
				this.plane=(VectorND)GetInput("inputVector");
				this.output=new Output();
				this.scene= new Scene(this.inputGrid,this.tetrahedronsName, this.neighborsName , this.valuesName );
				determineMarginalIntensities();
				this.candidates=new Candidates();
				this.intersections = new Intersections();
				computation();
				SetOutput("output", this.outputGrid, false);
			}
			else
			{
				// A new plane reuses the Scene and only resets its per-slice state. Changed names
				// need a new Scene because the constructor binds arrays by name.
				if (!isPlaneTheSame(this.plane, (VectorND)GetInput("inputVector")) || this.parameterChanged==true )
				{
					this.plane=(VectorND)GetInput("inputVector");
					if (this.parameterChanged)	// the input attribute names may have changed
					{
						this.scene= new Scene(this.inputGrid,this.tetrahedronsName, this.neighborsName , this.valuesName );
						determineMarginalIntensities();
					}
					scene.furtherInitialization();
					computation();
					SetOutput("output", this.outputGrid, false);
					this.parameterChanged=false;
				}
				else
				{
					// Nothing changed, so the previous grid is sent again with the flag set to
					// true.
					SetOutput("output", this.outputGrid, true);
				}
			}
		}
	}
}
