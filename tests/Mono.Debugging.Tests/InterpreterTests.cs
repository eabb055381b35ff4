/*
 * Runs static methods of an assembly built from Source through the IL interpreter, passing
 * arguments as objects and unwrapping results from Val. Run finds a method of Interp.Code by name
 * and reads its body from the built image. It then interprets the method in a reflection context
 * that holds the options and the arguments. The runtime assembly, the loader and the metadata are
 * shared statics from one optimized build. Faults of the interpreted code arrive wrapped in
 * ExpectedInterpreterException, and RealException unwraps them.
 */
using System;
using System.Linq;
using System.Reflection;
using Debugger.Common.Tests;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Evaluation.EvaluatorExceptions;
using Mono.Debugging.Evaluation.NewGen.VirtualExecution;
using Xunit;

namespace Mono.Debugging.Tests
{
  /// <summary>The IL interpreter's rules, run on methods of a built assembly against the tests' reflection context.</summary>
  public class InterpreterTests
  {
    private const string Source =
@"namespace Interp
{
  public class Box2 { public int X; public static int Count = 3; public Box2(int x) { X = x; } public virtual int Get() => X; }
  public class Box3 : Box2 { public Box3(int x) : base(x) { } public override int Get() => X * 10; }

  public static class Code
  {
    public static int Arith(int a, int b) => (a + b) * 3 - b / 2 % 5;
    public static long Widen(int a) => (long) a << 33;
    public static double Mixed(int a, double d) => a / 2 + d;
    public static byte Narrow(int a) => unchecked((byte) a);
    public static int Checked(int a) => checked(a + 1);
    public static int Loop(int n) { int s = 0; for (int i = 0; i < n; i++) if (i % 2 == 0) s += i; return s; }
    public static bool Compare(int a, int b) => a > b && a != 0;
    public static string Switch(int k) { switch (k) { case 0: return ""zero""; case 1: return ""one""; case 2: return ""two""; default: return ""many""; } }
    public static string Concat(int x) => ""v="" + x.ToString();
    public static int Fields(int x) { var b = new Box2(x); b.X += Box2.Count; return b.X; }
    public static int Virtual(int x) { Box2 b = new Box3(x); return b.Get(); }
    public static int Arrays(int n) { var a = new int[n]; for (int i = 0; i < n; i++) a[i] = i * i; return a[n - 1] + a.Length; }
    public static int Grid(int[,] g, int v) { g[1, 2] = v; return g[1, 2] * 10 + g[0, 2]; }
    public static int Divide(int a, int b) => a / b;
    public static int Length(string s) => s.Length;
  }
}
";

    /// <summary>
    /// Built with optimization on; the runtime assembly and the metadata below both come from this
    /// one build.
    /// </summary>
    private static readonly TestAssemblyBuilder.Built ourBuilt = TestAssemblyBuilder.Build("Interp", Source, optimize: true);
    private static readonly Assembly ourAssembly = Assembly.Load(ourBuilt.Image);
    private static readonly MetadataLoader ourLoader = new MetadataLoader();
    private static readonly IMetadataAssembly ourMetadata = ourLoader.LoadFrom(FileSystemPath.Parse(ourBuilt.DllPath));

    /// <summary>
    /// Default options; Concat passing with them shows that calls into the target are allowed by
    /// default.
    /// </summary>
    private static object Run(string name, params object[] arguments) => Run(new EvaluationOptions(), name, arguments);

    private static object Run(EvaluationOptions options, string name, params object[] arguments)
    {
      var method = ourMetadata.GetTypeInfoFromQualifiedName("Interp.Code", false).GetMethods().Single(x => x.Name == name);
      var body = new ImageBodyReader(ourMetadata).GetMethodBody(method);
      var context = new ReflectionInterpreterContext(new TestContext(new TestSession(), options), ourLoader, ourAssembly, ourMetadata, arguments);
      // No instance is passed, since every method here is static; a null result gives null.
      return new ILCodeInterpreter<Val>(context, ourLoader).ExecuteMethod(method, body, null)?.Obj;
    }

    /// <summary>
    /// Unwraps the exception the interpreted code raised from the interpreter's wrapper.
    /// </summary>
    private static Exception RealException(Action run) => Assert.Throws<ExpectedInterpreterException>(run).RealException;

    [Fact]
    public void ArithmeticAndConversions()
    {
      // (7 + 4) * 3 = 33, minus 4 / 2 % 5 = 2, gives 31.
      Assert.Equal(31, Run("Arith", 7, 4));
      // The value is widened to long before the shift, so bit 33 survives.
      Assert.Equal(1L << 33, Run("Widen", 1));
      // 5 / 2 is integer division, giving 2, then 2 + 0.5 = 2.5.
      Assert.Equal(2.5, Run("Mixed", 5, 0.5));
      // 300 truncated to a byte keeps 300 - 256 = 44.
      Assert.Equal((byte) 44, Run("Narrow", 300));
    }

    [Fact]
    public void BranchesLoopsAndSwitches()
    {
      // Even i below 10: 0 + 2 + 4 + 6 + 8 = 20.
      Assert.Equal(20, Run("Loop", 10));
      Assert.Equal(true, Run("Compare", 3, 2));
      // 0 > -1 holds, but a != 0 fails, so the result is false.
      Assert.Equal(false, Run("Compare", 0, -1));
    }

    [Fact]
    public void UnsupportedInstructionIsReportedNotGuessed()
    {
      // The interpreter has no 'switch'; it says so instead of running on.
      Assert.Throws<NotSupportedYetException>(() => Run("Switch", 2));
    }

    [Fact]
    public void CallsFieldsObjectsAndArrays()
    {
      Assert.Equal("v=42", Run("Concat", 42));
      // 4 plus the static Count of 3.
      Assert.Equal(7, Run("Fields", 4));
      // The call goes through Box2, but Box3's override runs: 3 * 10.
      Assert.Equal(30, Run("Virtual", 3));
      // The squares are 0, 1, 4 and 9; the last, 9, plus the length 4 gives 13.
      Assert.Equal(13, Run("Arrays", 4));
      // g[1, 2] is set to 9 and g[0, 2] stays 0: 9 * 10 + 0 = 90.
      Assert.Equal(90, Run("Grid", new int[2, 3], 9));
    }

    [Fact]
    public void ExceptionsOfTheEvaluatedCodeAreReportedAsThrownByIt()
    {
      Assert.IsType<DivideByZeroException>(RealException(() => Run("Divide", 1, 0)));
      // A checked add of one to int.MaxValue overflows.
      Assert.IsType<OverflowException>(RealException(() => Run("Checked", int.MaxValue)));
      // The null is wrapped in an array so it is passed as the one argument, not as the params
      // array itself.
      Assert.IsType<NullReferenceException>(RealException(() => Run("Length", new object[] {null})));
      // With n = 0 the array is empty, and a[n - 1] reads index -1.
      Assert.IsType<IndexOutOfRangeException>(RealException(() => Run("Arrays", 0)));
    }

    [Fact]
    public void CallsAreRefusedWhenTheOptionsForbidInvokes()
    {
      Assert.Throws<TargetInvokeDisabledException>(() => Run(new EvaluationOptions { AllowTargetInvoke = false }, "Concat", 1));
      // Arith makes no calls, so it still runs when invokes are forbidden; Concat calls ToString
      // and is refused.
      Assert.Equal(31, Run(new EvaluationOptions { AllowTargetInvoke = false }, "Arith", 7, 4));
    }
  }
}
