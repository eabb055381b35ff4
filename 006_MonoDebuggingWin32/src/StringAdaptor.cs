/*
 * Exposes a debuggee string to the evaluator. It keeps the evaluation context and the value, and
 * unwraps the value to the runtime string interface on each access. The length is read from the
 * target through that interface.
 */
using System;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.UI.Interop;
using Mono.Debugging.Evaluation;
using Mono.Debugging.Win32.Utils;
using SharpGen.Runtime;

namespace Mono.Debugging.Win32
{
  public partial class StringAdaptor : IStringAdaptor
  {
    private readonly CorEvaluationContext ctx;
    private readonly ICorValue obj;

    public StringAdaptor(EvaluationContext ctx, ICorValue obj)
    {
      this.ctx = (CorEvaluationContext) ctx;
      this.obj = obj;
    }

    private ICorDebugStringValue UnwrapString()
    {
      // If unwrapping yields null, the value is rejected with InvalidOperationException.
      ICorDebugStringValue realObject = this.obj.Value.GetRealObject<ICorDebugStringValue>(this.ctx, true);
      if ((ComObject) realObject == (ComObject) null)
        throw new InvalidOperationException("object reference is not a string");
      return realObject;
    }

    public int Length
    {
      get
      {
        uint pcchString;
        HResultsEx.AssertSucceeded(this.UnwrapString().GetLength(out pcchString), "Cannot take the string value length.");
        return (int) pcchString;
      }
    }

    /// <summary>
    /// Slices the full Value string rather than reading a range from the target.
    /// </summary>
    public string Substring(int index, int length) => this.Value.Substring(index, length);
  }
}
