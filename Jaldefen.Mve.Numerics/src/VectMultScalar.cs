using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Numerics {
  /// <summary>
  /// Performs the multiplication of 2D vector by scalar value: result = vector * scalar. 
  /// </summary>
  [PortInfo("result", "result")]
  [PortInfo("scalar", "scalar value")]
  [PortInfo("vector", "vektor")]
  [Jaldefen.Mve.Core.ModuleInfo("Jan Novak",
  "Performs the multiplication of 2D vector by scalar value: result = vector * scalar.")]
  public class VectMultScalar : Jaldefen.Mve.Core.Module {
    private Vector2D result = new Vector2D();

    /// <summary>
    /// Constructor.
    /// </summary>
    public VectMultScalar() {
      AddInPort("scalar", typeof(Jaldefen.Mve.Numerics.Scalar));
      AddInPort("vector", typeof(Jaldefen.Mve.Numerics.Vector2D));
      AddOutPort("result", typeof(Jaldefen.Mve.Numerics.Vector2D));
    }
    /// <summary>
    /// Performs the execution of the module. 
    /// </summary>
    public override void Execute() {
      if (!IsAllDataSame()) {
        Scalar scalar = (Scalar)GetInput("scalar");
        Vector2D vector =(Vector2D)GetInput("vector");

        result.X = vector.X * scalar.Value;
        result.Y = vector.Y * scalar.Value;
        SetOutput("result", result);
      } else
        SetOutput("result", result, true);
    }
  }
}
