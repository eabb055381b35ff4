// Stand-in for the debugger engine's types (Microsoft.VisualStudio.Debugger.*): the kinds of aliases and the flags an
// expression is evaluated with.
using System;

namespace Microsoft.VisualStudio.Debugger.Clr
{
  public enum DkmClrAliasKind
  {
    Exception,
    StowedException,
    ReturnValue,
    Variable,
    ObjectId,
  }
}

namespace Microsoft.VisualStudio.Debugger.Evaluation
{
  [Flags]
  public enum DkmEvaluationFlags
  {
    None = 0,
    TreatAsExpression = 1,
    TreatFunctionAsAddress = 2,
    NoSideEffects = 4,
    NoFuncEval = 8,
    DesignTime = 16,
    AllowImplicitVariables = 32,
    ForceEvaluationNow = 64,
    ShowValueRaw = 128,
    ForceRealFuncEval = 256,
    HideNonPublicMembers = 512,
    NoToString = 1024,
    NoFormatting = 2048,
    NoRawView = 4096,
    NoQuotes = 8192,
    DynamicView = 16384,
    ResultsOnly = 32768,
    NoExpansion = 65536,
    FilterToFavorites = 131072,
    UseSimpleDisplayString = 262144,
  }
}
