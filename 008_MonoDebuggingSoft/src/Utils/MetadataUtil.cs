using System.Collections.Generic;
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.MetadataAndPdb;
using JetBrains.Annotations;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.IL;
using JetBrains.Metadata.Reader.API;
using Mono.Debugging.Client;

namespace Mono.Debugging.Soft
{
  /// <summary>
  /// What the soft debugger reads from a method's IL in the module's metadata: the calls of a range of it (smart
  /// step into), and its sequence points merged where the runtime maps an unconditional branch to the next line.
  /// </summary>
  public static class MetadataUtil
  {
    /// <summary>
    /// The calls (call, callvirt, newobj) in [startOffset, endOffset) of the method's body, in IL order; null where
    /// the body can't be read.
    /// </summary>
    [CanBeNull]
    public static List<SmartStepIntoElement> FetchSmartStepIntoElements(uint methodToken, [NotNull] DebuggerModuleMetadata metadata, int startOffset, int endOffset)
    {
      var body = GetMethodBody(methodToken, metadata);
      if (body == null)
        return null;

      var elements = new List<SmartStepIntoElement>();
      foreach (var instruction in body.Instructions)
      {
        if (instruction.Offset < startOffset || instruction.Offset >= endOffset)
          continue;
        var code = instruction.Code.Value;
        if (code != OpcodeValue.Call && code != OpcodeValue.Callvirt && code != OpcodeValue.Newobj)
          continue;
        var method = (instruction.Operand as MethodInstantiation)?.MethodSpecification.Method ?? (instruction.Operand as MethodSpecification)?.Method;
        if (method == null)
          continue;
        elements.Add(new SmartStepIntoElement(method.Name, method.Token.Value, instruction.Offset));
      }
      return elements;
    }

    /// <summary>
    /// The method's sequence points, where a point whose code starts with an unconditional branch is folded into the
    /// point before it (the runtime reports such a branch at the next line); null where the body can't be read.
    /// </summary>
    [CanBeNull]
    public static IReadOnlyList<IManagedSequencePoint> GetMergedSequencePoints([NotNull] this DebuggerModuleMetadata metadata, [NotNull] IManagedSymbolMethod method)
    {
      var body = GetMethodBody(method.Token, metadata);
      if (body == null)
        return null;

      var instructions = body.Instructions;
      var byOffset = instructions.ToDictionary(x => x.Offset);
      var points = method.SequencePoints.OrderBy(x => x.Offset).ToList();
      var extended = new List<ExtendedSequencePoint>();
      for (var i = 0; i < points.Count; i++)
      {
        var start = points[i].Offset;
        var end = i + 1 < points.Count ? points[i + 1].Offset : int.MaxValue;
        var covered = instructions.Where(x => x.Offset >= start && x.Offset < end)
          .Select(x => ExtendedInstruction.Create(x, GetBranchTarget(x, byOffset) ?? x))
          .ToList();
        extended.Add(ExtendedSequencePoint.Create(points[i], covered));
      }
      return SequencePointMerger.Merge(extended);
    }

    [CanBeNull]
    private static Instruction GetBranchTarget(Instruction instruction, Dictionary<int, Instruction> byOffset)
    {
      var code = instruction.Code.Value;
      if (code != OpcodeValue.Br && code != OpcodeValue.Br_S)
        return null;
      return instruction.Operand is int target && byOffset.TryGetValue(target, out var targetInstruction) ? targetInstruction : null;
    }

    [CanBeNull]
    private static IMethodBody GetMethodBody(uint methodToken, [NotNull] DebuggerModuleMetadata metadata)
    {
      var method = metadata.MetadataAssembly?.Internals.GetMethodFromToken(new MetadataToken(methodToken))?.Method;
      if (method == null)
        return null;
      using (var cookie = metadata.CreateImageBodyReader())
        return cookie.Reader?.GetMethodBody(method);
    }
  }
}
