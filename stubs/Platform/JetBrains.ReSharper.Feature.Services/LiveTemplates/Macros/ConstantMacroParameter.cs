// Stand-in for the IDE's live templates
// (JetBrains.ReSharper.Feature.Services.LiveTemplates.Macros.ConstantMacroParameter): a macro's parameter given as a
// constant.
namespace JetBrains.ReSharper.Feature.Services.LiveTemplates.Macros
{
  public class ConstantMacroParameter
  {
    public ConstantMacroParameter(string value)
    {
      Value = value;
    }

    public string Value { get; }

    public override string ToString() => Value;
  }
}
