// Stand-in for the IDE platform's text controls (JetBrains.TextControl.DataContext): the data context of an editor, as
// settings and dialogs take it. Plain: a context with no rules of its own.
using System;
using JetBrains.Application.DataContext;
using JetBrains.Lifetimes;

namespace JetBrains.TextControl.DataContext
{
  public static class TextControlDataContextEx
  {
    public static Func<Lifetime, DataContexts, IDataContext> ToDataContext(this ITextControl textControl) =>
      (lifetime, dataContexts) => dataContexts.CreateWithDataRules(lifetime, new IDataRule[0]);
  }
}
