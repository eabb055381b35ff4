// Stand-in for the maker's code-annotation attributes (JetBrains.Annotations): markers only, read by analysers.
using System;

namespace JetBrains.Annotations
{
  [AttributeUsage(AttributeTargets.All)] public sealed class NotNullAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class CanBeNullAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class ItemNotNullAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class PureAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class MustUseReturnValueAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
  public sealed class ContractAnnotationAttribute : Attribute
  {
    /// <summary>
    /// The contract string is dropped in this stub; the JetBrains.Annotations attribute keeps it in
    /// its Contract property.
    /// </summary>
    public ContractAnnotationAttribute(string contract) { }
  }

  [Flags]
  public enum ImplicitUseKindFlags { Assign = 2 }

  [Flags]
  public enum ImplicitUseTargetFlags { Members = 2 }

  [AttributeUsage(AttributeTargets.All)]
  public sealed class UsedImplicitlyAttribute : Attribute
  {
    public UsedImplicitlyAttribute() { }
    public UsedImplicitlyAttribute(ImplicitUseTargetFlags targetFlags) { }
  }

  [AttributeUsage(AttributeTargets.All)]
  public sealed class MeansImplicitUseAttribute : Attribute
  {
    public MeansImplicitUseAttribute() { }
    public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags) { }
  }
}
