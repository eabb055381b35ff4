// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Refactorings.ChangeSignature.ChangeSignatureModel): a
// signature being changed: its name, return type and parameters, which can be added, removed and moved; its preview and
// errors. Plain: the parameters are a list; the preview is the C# signature; a name or type that is no identifier is an
// error.
using System.Collections.Generic;
using System.Linq;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Naming.Impl;

namespace JetBrains.ReSharper.Refactorings.ChangeSignature
{
  public class ChangeSignatureModel
  {
    private readonly List<ChangeSignatureParameter> myParameters;

    public ChangeSignatureModel(string name, string returnTypeName, IEnumerable<ChangeSignatureParameter> parameters)
    {
      Name = name;
      ReturnTypeName = returnTypeName;
      myParameters = parameters.ToList();
      HadParams = myParameters.Count > 0 && myParameters[myParameters.Count - 1].ParameterModifierString == "params";
    }

    public string Name { get; set; }
    public string ReturnTypeName { get; set; }
    public bool CreateProxy { get; set; }
    public bool HadParams { get; }
    public bool HadThis { get; set; }
    public bool ModifiersAreAllowed { get; set; } = true;
    public bool IsValid => true;
    public ChangeSignatureParameter[] ChangeSignatureParameters => myParameters.ToArray();

    /// <summary>Adds a parameter at the index (at the end for -1).</summary>
    public void Add(int index) => myParameters.Insert(index < 0 ? myParameters.Count : index, new ChangeSignatureParameter("object", "parameter" + (myParameters.Count + 1)));
    public void Remove(int index) => myParameters.RemoveAt(index);
    public bool Removable(int index) => index >= 0 && index < myParameters.Count;
    public bool CanMoveUp(int index) => index > 0 && index < myParameters.Count;
    public bool CanMoveDown(int index) => index >= 0 && index < myParameters.Count - 1;
    public void MoveUp(int index) => Swap(index, index - 1);
    public void MoveDown(int index) => Swap(index, index + 1);

    public string GetPreview() =>
      ReturnTypeName + " " + Name + "(" + string.Join(", ", myParameters.Select(parameter => parameter.ToString())) + ")";

    /// <summary>What is wrong with the signature, or null.</summary>
    public string GetErrors()
    {
      if (!NamingUtil.IsIdentifier(Name)) return "'" + Name + "' is not a valid name";
      var wrong = myParameters.FirstOrDefault(parameter => !NamingUtil.IsIdentifier(parameter.ParameterName));
      return wrong == null ? null : "'" + wrong.ParameterName + "' is not a valid parameter name";
    }

    public string GetParameterKindDescription(ParameterKind kind, bool isParams, bool isOptional, bool isThis) =>
      isParams ? "params" : kind == ParameterKind.REFERENCE ? "ref" : kind == ParameterKind.OUTPUT ? "out" : "";

    public string GetOptionalDescription() => "optional";

    public bool IsValidExpression(string text) => !string.IsNullOrWhiteSpace(text);

    private void Swap(int a, int b)
    {
      var parameter = myParameters[a];
      myParameters[a] = myParameters[b];
      myParameters[b] = parameter;
    }
  }
}
