/*
 * Turns a debuggee value into a ValuePresentation or a plain string within an evaluation context.
 * All type parameters are contravariant, so a presenter that accepts a base type can be used where
 * a derived one is expected.
 */
using System.Diagnostics.CodeAnalysis;
using Mono.Debugging.Backend;
using Mono.Debugging.Client;
using Mono.Debugging.Evaluation.NewGen.VirtualExecution;
using Mono.Debugging.Evaluation.TypeResolution;
using Mono.Debugging.ExternalProviders;
using Mono.Debugging.Tools;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Evaluation.Presentation
{
  public interface IValuePresenter<in TContext, in TType, in TValue> where TContext : EvaluationContext
  {
    ValuePresentation TargetValueToPresentation(TContext ctx, TValue obj);

    string TargetValueToString(TContext ctx, TValue obj);
  }
}
