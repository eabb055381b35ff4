// Stand-in for the IDE's refactoring engine
// (JetBrains.ReSharper.Refactorings.ChangeSignature.ChangeSignatureParameter): a parameter of a signature being
// changed: its type, name and modifier as the user writes them. Plain: it keeps them.
namespace JetBrains.ReSharper.Refactorings.ChangeSignature
{
  public class ChangeSignatureParameter
  {
    public ChangeSignatureParameter(string typeName, string parameterName, string parameterModifierString = "")
    {
      TypeName = typeName;
      ParameterName = parameterName;
      ParameterModifierString = parameterModifierString;
    }

    public string TypeName { get; set; }
    public string ParameterName { get; set; }
    public string ParameterModifierString { get; set; }

    public override string ToString() => (ParameterModifierString + " " + TypeName + " " + ParameterName).Trim();
  }
}
