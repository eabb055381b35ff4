// Stand-in for the IDE's completion picker
// (JetBrains.ReSharper.Feature.Services.UI.CompletionPicker.NameCompletionEdit): an edit box for a new name that
// suggests names made from roots after a naming policy. Plain: the suggestions are the roots as they are; the box
// starts with the name given.
using System.Collections.Generic;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Naming.Impl;

namespace JetBrains.ReSharper.Feature.Services.UI.CompletionPicker
{
  public class NameCompletionEdit : CompletionPickerEdit
  {
    public NameCompletionEdit(ISolution solution, IPsiSourceFile sourceFile, CompletionPickerEditComponents components)
      : base(components, solution)
    {
    }

    public NamingPolicy NamingPolicy { get; set; }

    /// <summary>The names offered besides what is typed.</summary>
    public IList<string> Suggestions { get; } = new List<string>();

    public void SetProperties(string name, IEnumerable<string> roots, NamingPolicy policy, PsiLanguageType language)
    {
      NamingPolicy = policy;
      Suggestions.Clear();
      foreach (var root in roots ?? new string[0]) Suggestions.Add(root);
      Text.Value = name;
    }
  }
}
