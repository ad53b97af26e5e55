using System;
using System.Reflection;
using System.ComponentModel;

using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Numerics {
  /// <summary>
  /// A source module for Integer
  /// </summary>
  [PortInfo("Integer", "Resulting Integer")]
  [ModuleInfo("Petr Dvorak",
  "A source module for Integer")]
  public class IntegerSource : Jaldefen.Mve.Core.Module {
    /// <summary>
    /// Output port.
    /// </summary>
    private Integer output;

    /// <summary>
    /// Value
    /// </summary>
    private int val;
    /// <summary>
    /// Integer value that will be used as output of the module. If randomized is set to true,
    /// Value is used as upper limit.
    /// </summary>
    [Category("Data")]
    [Description("Integer value that will be used as output of the module. If randomized is set to true, Value is used as upper limit.")]
    public int Value {
      get { return val; }
      set { val = value; }
    }
    /// <summary>
    /// Randomize
    /// </summary>
    private bool randomize = false;
    /// <summary>
    /// Generate random Integer
    /// </summary>
    [Category("Random")]
    [Description("Generate random Integer")]
    public bool Randomize {
      get { return randomize; }
      set { randomize = value; }
    }
    /// <summary>
    /// Random instance
    /// </summary>
    System.Random random = new System.Random();

    /// <summary>
    /// Random seed, negative means non-deterministic
    /// </summary>
    private int randomSeed = 0;
    /// <summary>
    /// Random seed
    /// </summary>
    [Category("Random")]
    [Description("Random seed")]
    public int RandomSeed {
      get { return randomSeed; }
      set {
        randomSeed = value;
        if (randomSeed < 0) {
          random = new System.Random();
        } else {
          random = new System.Random(randomSeed);
        }
      }
    }

    /// <summary>
    /// ForceExecution
    /// </summary>
    private bool forceExecution = false;
    /// <summary>
    /// Force execution when nothing changed.
    /// </summary>
    [Category("Execution")]
    [Description("Force execution when nothing changed.")]
    public bool ForceExecution {
      get { return forceExecution; }
      set { forceExecution = value; }
    }

    /// <summary>
    /// Constructor. 
    /// </summary>
    public IntegerSource() {
      AddOutPort("Integer", typeof(Integer));
    }

    /// <summary>
    /// Execute
    /// </summary>
    public override void Execute() {
      if (IsAllUserSettingsSame() && !forceExecution) {
        WriteDebug("Skip execution", "nothing changed");
        ProgressInfo(1);
        SetOutput("Integer", output, true);
        return;
      }
      if (randomize) {
        if (val > 0) {
          output = new Integer(random.Next(val));
        } else {
          output = new Integer(random.Next());
        }
        ProgressInfo(1);
        SetOutput("Integer", output, false);
      } else {
        output = new Integer(val);
        ProgressInfo(1);
        SetOutput("Integer", output, false);
      }
    }
  }
}
