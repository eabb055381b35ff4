/*
 * Drives a live Mono debuggee through the soft debugger session and checks what each feature
 * reports back. Every test builds a DebuggeeSession and sets breakpoints or catchpoints before
 * starting or attaching. It then alternates a session command with Wait for the matching event,
 * and reads stacks, frames and values only while the debuggee is stopped. Line turns a marker name
 * into the line number that TopLine is compared with. The last test needs no debuggee: it reads
 * the target's .mdb symbols, then an .mdb written on the spot that holds a hidden line.
 */
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.PathResolution;
using Debugger.Common.SymReaders;
using JetBrains.Util;
using Mono.CompilerServices.SymbolWriter;
using Mono.Debugger.Soft;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Client;
using Mono.Debugging.Client.DebuggerOptions;
using Mono.Debugging.Client.Events;
using Mono.Debugging.Evaluation.OverloadResolution;
using Mono.Debugging.Soft.MdbSymbols;
using Xunit;

namespace Mono.Debugging.Soft.Tests
{
  /// <summary>The soft debugger's jobs through its session, against a real Mono program (Debuggee/Target.cs).</summary>
  public class SoftDebuggerTests
  {
    [Fact]
    public void BreakpointStopsWhereSetAndTheFrameIsEvaluated()
    {
      using (var debuggee = new DebuggeeSession())
      {
        // The breakpoint is added before Start, so it is in place when the program begins to run.
        debuggee.AddBreakpoint("TWICE");
        debuggee.Start();
        // Wait returns the event that stopped the debuggee; its thread carries the call stack read
        // below.
        var stop = debuggee.Wait(TargetEventType.TargetHitBreakpoint);
        var session = debuggee.Session;

        // The line, the stack and the values of the frames.
        Assert.Equal(DebuggeeSession.Line("TWICE"), debuggee.TopLine);
        // Frames are listed innermost first: the stop is inside Calc.Twice, and Main is its
        // caller.
        Assert.Equal(new[] {"Calc.Twice", "Target.Main"}, stop.Thread.CallStack.Frames.Select(x => x.Properties.TypeName + "." + x.Properties.MethodName));
        var top = debuggee.TopFrame;
        // Locals are keyed by name; the instance appears as a local called this, whose fields are
        // its children.
        var locals = top.GetAllLocals(debuggee.Options).ToDictionary(x => x.Name);
        Assert.Equal("17", locals["x"].Value);
        Assert.Equal("0", locals["doubled"].Value);
        Assert.Equal("10", locals["this"].GetChild("offset").Value);
        // Frames below the top are evaluated too; the second frame is Main's.
        Assert.Equal("17", stop.Thread.CallStack.Frames[1].GetAllLocals(debuggee.Options).Single(x => x.Name == "total").Value);

        // Arithmetic, a call and a field; an expression that does not compile gives its error.
        Assert.Equal("57", top.GetExpressionValue("x * 2 + Add(1, 2) + offset", debuggee.Options).Value);
        // A malformed expression does not throw: it comes back as a value flagged as an error,
        // with the message as its text.
        var error = top.GetExpressionValue("x +", debuggee.Options);
        Assert.True(error.IsError);
        Assert.False(string.IsNullOrEmpty(error.Value));
        // With x at 17 this gives 18, showing the frame still evaluates after a failed compile.
        Assert.Equal("18", top.GetExpressionValue("x + 1", debuggee.Options).Value);

        // An object id names the object.
        Assert.Equal("$calc", session.ObjectIdManager.MakeObjectId(locals["this"], "$calc"));
        // GetObjectId hands back the name given to this same value earlier.
        Assert.Equal("$calc", session.ObjectIdManager.GetObjectId(locals["this"]));

        // Overload resolution over the runtime's types: exact, widening, reference and null arguments.
        var ctx = new SoftEvaluationContext(session, (IStackFrame<StackFrame>) top, debuggee.Options);
        // calc is the runtime type declaring the stopped method, where the Pick overloads are
        // looked up.
        var calc = ctx.Frame.Method.DeclaringType;
        string Pick(params string[] argumentTypes)
        {
          // Each type name becomes the debuggee's own TypeMirror; a null entry stays null and
          // stands for a null argument.
          var types = argumentTypes.Select(x => x == null ? null : session.Adapter.GetType(ctx, x)).ToArray();
          var result = (ResolutionResult<TypeMirror, MethodMirror>) session.Adapter.MethodResolver.ResolveMethod(ctx, calc, "Pick", new TypeMirror[0], types, false);
          // The chosen overload is named by its first parameter's type, and a failure by the
          // result kind, so both outcomes compare as strings.
          return result.IsSuccess() ? result.SelectedCandidate.Method.GetParameters()[0].ParameterType.Name : result.Kind.ToString();
        }
        Assert.Equal("Int32", Pick("System.Int32"));
        // Int16 has no exact match and widens to the Int32 overload.
        Assert.Equal("Int32", Pick("System.Int16"));
        // UInt32 has no implicit conversion to Int32 but has one to Int64, so the Int64 overload
        // wins.
        Assert.Equal("Int64", Pick("System.UInt32"));
        Assert.Equal("String", Pick("System.String"));
        // A null argument fits only reference parameters, and the expected String shows it is
        // preferred over Object.
        Assert.Equal("String", Pick(new string[] {null}));
        // Double reaches only the Object overload among the candidates.
        Assert.Equal("Object", Pick("System.Double"));
        // Two arguments fit no overload, so a kind comes back instead of a method.
        Assert.Equal("NoApplicableMethods", Pick("System.Int32", "System.Int32"));

        // Type-load filters: a new file name finds its loaded types (ignoring case); a known one changes nothing.
        session.TypeLoadManager.UpdateTypeLoadFiltersForSourceFile("target.cs");
        // The collection is kept so the next call can be checked against this very instance.
        var loaded = session.TypeLoadManager.AlreadyLoadedTypes;
        Assert.Contains(loaded, x => x.FullName == "Calc");
        session.TypeLoadManager.UpdateTypeLoadFiltersForSourceFile("target.cs", "Target.cs");
        // Same rather than Equal: a file already known must leave the collection object untouched,
        // not rebuild an equal one.
        Assert.Same(loaded, session.TypeLoadManager.AlreadyLoadedTypes);

        // Continue lets the debuggee run to its end; the exit code checked is the program's own.
        session.Continue();
        Assert.Equal(57, debuggee.Wait(TargetEventType.TargetExited).ExitCode);
      }
    }

    [Fact]
    public void StepsOverIntoAndOutAndStepsOverProperties()
    {
      using (var debuggee = new DebuggeeSession())
      {
        debuggee.AddBreakpoint("BREAK");
        debuggee.Start();
        debuggee.Wait(TargetEventType.TargetHitBreakpoint);
        var session = debuggee.Session;

        // Each step is followed by a wait for StepFinished, since the top frame is read only once
        // the step has stopped.
        session.NextLine();
        debuggee.Wait(TargetEventType.StepFinished);
        Assert.Equal(DebuggeeSession.Line("AFTER"), debuggee.TopLine);

        // StepLine from the AFTER line enters the call on it, so the top frame becomes Twice.
        session.StepLine();
        debuggee.Wait(TargetEventType.StepFinished);
        Assert.Equal("Twice", debuggee.TopMethod);

        // StepOut finishes Twice and stops back in its caller.
        session.StepOut();
        debuggee.Wait(TargetEventType.StepFinished);
        Assert.Equal("Main", debuggee.TopMethod);

        // Stepping into a line with a property: the getter is stepped over (the option's default).
        session.NextLine();
        debuggee.Wait(TargetEventType.StepFinished);
        Assert.Equal(DebuggeeSession.Line("PROPERTY"), debuggee.TopLine);
        session.StepLine();
        debuggee.Wait(TargetEventType.StepFinished);
        // Both checks count: the method shows the getter was not entered, and the line shows the
        // step ended on the next line of Main.
        Assert.Equal("Main", debuggee.TopMethod);
        Assert.Equal(DebuggeeSession.Line("GENERATED"), debuggee.TopLine);
      }
    }

    [Fact]
    public void GeneratedCodeIsSteppedOverWhenPropertiesAreNot()
    {
      using (var debuggee = new DebuggeeSession())
      {
        debuggee.AddBreakpoint("PROPERTY");
        // Stepping is no longer limited to project assemblies, and property getters are no longer
        // stepped over.
        debuggee.Start(new DebuggerSessionOptions {ProjectAssembliesOnly = false, StepOverPropertiesAndOperators = false});
        debuggee.Wait(TargetEventType.TargetHitBreakpoint);
        var session = debuggee.Session;

        session.StepLine();
        debuggee.Wait(TargetEventType.StepFinished);
        // With the property option off, StepLine now enters the getter.
        Assert.Equal("get_Computed", debuggee.TopMethod);
        Assert.Equal(DebuggeeSession.Line("COMPUTED"), debuggee.TopLine);

        // Out of the getter and over the rest of the PROPERTY line, the step lands on the
        // GENERATED line.
        session.StepOut();
        debuggee.Wait(TargetEventType.StepFinished);
        session.NextLine();
        debuggee.Wait(TargetEventType.StepFinished);
        Assert.Equal(DebuggeeSession.Line("GENERATED"), debuggee.TopLine);

        // Even with the property option off, stepping into this line stays in Main, so generated
        // code is skipped on its own.
        session.StepLine();
        debuggee.Wait(TargetEventType.StepFinished);
        Assert.Equal("Main", debuggee.TopMethod);
      }
    }

    [Fact]
    public void AttachedSessionStopsAtTheCatchpoint()
    {
      using (var debuggee = new DebuggeeSession())
      {
        // The catchpoint is registered before attaching, so it is in force when the session
        // connects.
        debuggee.Session.BreakpointsManager.AddCatchpoint(Lifetime.Eternal, "System.InvalidOperationException", false, false, null, null);
        debuggee.StartAndAttach();
        // An attached session stops with ExceptionThrown, not a breakpoint event, and the top line
        // is the throwing one.
        debuggee.Wait(TargetEventType.ExceptionThrown);
        Assert.Equal(DebuggeeSession.Line("THROW"), debuggee.TopLine);
        // GetException reads the thrown object from the stopped frame.
        Assert.Equal("System.InvalidOperationException", debuggee.TopFrame.GetException(debuggee.Options).Type);

        debuggee.Session.Continue();
        // After the stop the program still runs on and exits with 57.
        Assert.Equal(57, debuggee.Wait(TargetEventType.TargetExited).ExitCode);
      }
    }

    [Fact]
    public void MdbSymbolsReadSequencePointsAndHiddenLines()
    {
      var pathResolution = new PathResolutionManager(new ISymbolToUserPathResolver[0]);
      var factory = new SoftDebuggerManagedSymbolReaderFactory(Lifetime.Eternal);

      // The debuggee has no PDB, so the .mdb beside it is read; its documents are found by the user's path.
      var symbols = factory.CreateManagedSymbolReaderForAssembly(Lifetime.Eternal, FileSystemPath.Parse(DebuggeeSession.TargetPath),
        DebugSymbolsKind.MdbOrPdb, MetadataImportHolder.Empty, pathResolution);
      Assert.Equal(SymbolsType.Mdb, symbols.Type);
      // The document is looked up by the user path of the target's source file, so the reader must
      // map its stored names to that path.
      var document = Assert.IsType<ManagedMdbSymbolReader>(symbols.Reader).GetDocument(pathResolution.CreateUserPathFrom(DebuggeeSession.SourceFile));
      // The method wanted is the one with a sequence point on the BREAK line.
      var main = document.Methods.Single(x => x.SequencePoints.Any(p => p.StartLine == DebuggeeSession.Line("BREAK")));
      // Same on the Url: every sequence point of the method refers to the one document object the
      // lookup returned.
      Assert.All(main.SequencePoints, x => Assert.Same(document.Url, x.Document.Url));

      // A hidden line is a sequence point of its own that the IL offsets after it map to.
      var mdb = System.IO.Path.GetTempFileName();
      // GetTempFileName creates the file; the writer's output is read back from that name with
      // .mdb added.
      var writer = new MonoSymbolWriter(mdb);
      var file = writer.DefineDocument("/src/Hidden.cs");
      writer.OpenMethod(writer.DefineCompilationUnit(file), 0, new MethodDef());
      writer.MarkSequencePoint(0, file, 3, 1, false);
      writer.MarkSequencePoint(5, file, 4, 1, true);
      writer.MarkSequencePoint(9, file, 5, 1, false);
      writer.CloseMethod();
      writer.WriteSymbolFile(System.Guid.NewGuid());
      var reader = factory.CreateManagedMdbSymbolReader(Lifetime.Eternal, System.IO.File.ReadAllBytes(mdb + ".mdb"), pathResolution, MetadataImportHolder.Empty).Reader;
      // The method is found by the same token the MethodDef stub handed to the writer.
      var method = reader.GetMethod(MethodDef.MethodToken);
      Assert.Equal(new[] {false, true, false}, method.SequencePoints.Select(x => x.IsHidden));
      // Offset 7 lies between the points at 5 and 9, so it maps to the hidden point at 5.
      Assert.True(method.GetCurrentSequencePoint(7).IsHidden);
      Assert.Equal(5, method.GetCurrentSequencePoint(9).StartLine);
    }

    /// <summary>
    /// A minimal method identity for the writer: a fixed name and the token the reader is later
    /// queried by.
    /// </summary>
    private sealed class MethodDef : IMethodDef
    {
      public const uint MethodToken = 0x06000001;
      public string Name => "M";
      public int Token => (int) MethodToken;
    }
  }
}
