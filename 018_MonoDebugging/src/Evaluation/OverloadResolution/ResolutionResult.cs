using System.Collections.Generic;
using JetBrains.Annotations;

namespace Mono.Debugging.Evaluation.OverloadResolution
{
  /// <summary>A method that overload resolution may choose, with the type it is called on.</summary>
  public class ResolutionMethodInfo<TType, TMethod>
  {
    public ResolutionMethodInfo([NotNull] TMethod method, [NotNull] TType ownerType)
    {
      Method = method;
      OwnerType = ownerType;
    }

    [NotNull] public TMethod Method { get; }
    [NotNull] public TType OwnerType { get; }
    public override string ToString() => $"{OwnerType}.{Method}";
  }

  /// <summary>An argument as overload resolution sees it: its type (null for the null literal) and how it is passed.</summary>
  public class ResolutionArgumentInfo<TType>
  {
    public ResolutionArgumentInfo([CanBeNull] TType type, bool isByRef = false, [CanBeNull] string name = null)
    {
      Type = type;
      IsByRef = isByRef;
      Name = name;
    }

    [CanBeNull] public TType Type { get; }
    public bool IsByRef { get; }

    /// <summary>The parameter name of a named argument; null for a positional one.</summary>
    [CanBeNull] public string Name { get; }
  }

  /// <summary>The outcome of overload resolution: the chosen method and the inferred method type arguments.</summary>
  public class ResolutionResult<TType, TMethod> : IResolutionResult
  {
    private ResolutionResult(ResolutionResultKind kind, ResolutionMethodInfo<TType, TMethod> selectedCandidate, TType[] methodTypeArguments,
      bool paramsInvocation, IReadOnlyList<ResolutionMethodInfo<TType, TMethod>> candidates)
    {
      Kind = kind;
      SelectedCandidate = selectedCandidate;
      MethodTypeArguments = methodTypeArguments;
      ParamsInvocation = paramsInvocation;
      Candidates = candidates;
    }

    public ResolutionResultKind Kind { get; }
    public bool ParamsInvocation { get; }
    [CanBeNull] public ResolutionMethodInfo<TType, TMethod> SelectedCandidate { get; }
    [NotNull] public TType[] MethodTypeArguments { get; }

    /// <summary>The methods that were applicable (for an ambiguity, those that tied).</summary>
    [NotNull] public IReadOnlyList<ResolutionMethodInfo<TType, TMethod>> Candidates { get; }

    public bool IsSuccess() => Kind == ResolutionResultKind.Success;

    public static ResolutionResult<TType, TMethod> Success([NotNull] ResolutionMethodInfo<TType, TMethod> selected, [NotNull] TType[] methodTypeArguments, bool paramsInvocation) =>
      new ResolutionResult<TType, TMethod>(ResolutionResultKind.Success, selected, methodTypeArguments, paramsInvocation, new[] {selected});

    public static ResolutionResult<TType, TMethod> NoApplicableMethods() =>
      new ResolutionResult<TType, TMethod>(ResolutionResultKind.NoApplicableMethods, null, new TType[0], false, new ResolutionMethodInfo<TType, TMethod>[0]);

    public static ResolutionResult<TType, TMethod> Ambiguous([NotNull] IReadOnlyList<ResolutionMethodInfo<TType, TMethod>> candidates) =>
      new ResolutionResult<TType, TMethod>(ResolutionResultKind.Ambigious, null, new TType[0], false, candidates);
  }
}
