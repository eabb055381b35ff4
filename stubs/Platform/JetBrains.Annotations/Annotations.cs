// Stand-in for the maker's code-annotation attributes (JetBrains.Annotations): markers only, read by analysers.
using System;

namespace JetBrains.Annotations
{
  [AttributeUsage(AttributeTargets.All)] public sealed class NotNullAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class CanBeNullAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class ItemNotNullAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class ItemCanBeNullAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class PureAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class InstantHandleAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class NoEnumerationAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
  {
    public NotifyPropertyChangedInvocatorAttribute() { }
    public NotifyPropertyChangedInvocatorAttribute(string parameterName) { }
  }

  [AttributeUsage(AttributeTargets.All)]
  public sealed class MustUseReturnValueAttribute : Attribute
  {
    public MustUseReturnValueAttribute() { }
    public MustUseReturnValueAttribute(string justification) { }
  }

  [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
  public sealed class ContractAnnotationAttribute : Attribute
  {
    public ContractAnnotationAttribute(string contract) { }
    public ContractAnnotationAttribute(string contract, bool forceFullStates) { }
  }

  [AttributeUsage(AttributeTargets.All)]
  public sealed class StringFormatMethodAttribute : Attribute
  {
    public StringFormatMethodAttribute(string formatParameterName) { }
  }

  [Flags]
  public enum ImplicitUseKindFlags { Default = 7, Access = 1, Assign = 2, InstantiatedWithFixedConstructorSignature = 4, InstantiatedNoFixedConstructorSignature = 8 }

  [Flags]
  public enum ImplicitUseTargetFlags { Default = 1, Itself = 1, Members = 2, WithMembers = 3 }

  [AttributeUsage(AttributeTargets.All)]
  public sealed class UsedImplicitlyAttribute : Attribute
  {
    public UsedImplicitlyAttribute() { }
    public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags) { }
    public UsedImplicitlyAttribute(ImplicitUseTargetFlags targetFlags) { }
    public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags) { }
  }

  [AttributeUsage(AttributeTargets.All)]
  public sealed class MeansImplicitUseAttribute : Attribute
  {
    public MeansImplicitUseAttribute() { }
    public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags) { }
    public MeansImplicitUseAttribute(ImplicitUseTargetFlags targetFlags) { }
    public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags) { }
  }

  [AttributeUsage(AttributeTargets.All)]
  public sealed class PublicAPIAttribute : Attribute
  {
    public PublicAPIAttribute() { }
    public PublicAPIAttribute(string comment) { }
  }
}
