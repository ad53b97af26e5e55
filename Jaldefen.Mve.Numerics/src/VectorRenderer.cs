using System.Threading;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Numerics
{
    /// <summary>
    /// Interface that represents a vector.
    /// </summary>
    [DataObject("Interface that represents a vector.")]
    public interface IVector : Jaldefen.Mve.Core.IDataObject
    {
        int Length { get; }
        double this[int index] { get; set; }

        double Abs();
    }

    /// <summary>
    /// Module for 2-dimensional, 3-dimensional and N-dimensional vectors rendering.
    /// </summary> 
    [ModuleInfo("Chris Example", "Module for vector rendering.", Assemblied="2004-09-4", IconName="VectorRenderer.ico")]
    [PortInfo("Input", "Vector for rendering.")]
    public class VectorRenderer : Module
    {
        private VectorRendererPanel panel;
        private IVector data;

        public VectorRenderer()
		{
            AddInPort("Input", typeof(IVector));
		}

        /// <summary>
        /// Executes task.
        /// </summary>
        public override void Execute()
        {
            this.data = (IVector)GetInput("Input");
            Thread t = new Thread(new ParameterizedThreadStart(RunRenderer));
            t.Start(this.data);
        }

        /// <summary>
		/// Shows the rendering panel of the vector given at the thread's start.
		/// </summary>
		public void RunRenderer(object vector)
		{
            panel = new VectorRendererPanel((IVector)vector);
            panel.ShowDialog();
		}
    }
}
