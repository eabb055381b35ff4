/*
 * Models dependencies between two type elements for the type diagrams. Each dependency records a
 * source type, a target type, a dependency kind and, optionally, source and target declared
 * elements held through envoys so they can be resolved again later. Subclasses add data for each
 * kind: field occurrences for aggregation, an immediacy flag for inheritance, and the involved
 * members for return types. TypeDependencies groups the dependencies of one owner type by target
 * type. A dependency counts as valid only while the store it was created with still lists it among
 * its source type's dependencies.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Psi;
using JetBrains.Util;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Psi.Resolve;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeElementsDependencies
{
  /// <summary>
  /// Base class for all kinds; it keeps the store so IsValid can check membership later.
  /// </summary>
  public class TypeElementsDependency
  {
    protected readonly ITypeElement mySourceTypeElement;
    protected readonly ITypeElement myTargetTypeElement;
    private readonly TypeElementDependencyType myType;
    private readonly TypeElementsDependenciesStore myStore;

    /// <summary>
    /// Null when no declared element was passed; otherwise the envoy resolves the element again on
    /// each read.
    /// </summary>
    private readonly DeclaredElementEnvoy<IClrDeclaredElement> mySourceDeclaredElementEnvoy;
    private readonly DeclaredElementEnvoy<IClrDeclaredElement> myTargetDeclaredElementEnvoy;

    public TypeElementsDependency(TypeElementsDependenciesStore store, ITypeElement sourceTypeElement,
      ITypeElement targetTypeElement, TypeElementDependencyType type, IClrDeclaredElement sourceDeclaredElement, IClrDeclaredElement targetDeclaredElement)
    {
      myStore = store;
      mySourceTypeElement = sourceTypeElement;
      myTargetTypeElement = targetTypeElement;
      myType = type;
      mySourceDeclaredElementEnvoy = sourceDeclaredElement == null ? null : new DeclaredElementEnvoy<IClrDeclaredElement>(sourceDeclaredElement, null);
      myTargetDeclaredElementEnvoy = targetDeclaredElement == null ? null : new DeclaredElementEnvoy<IClrDeclaredElement>(targetDeclaredElement, null);
    }

    public ITypeElement TargetTypeElement
    {
      get { return myTargetTypeElement; }
    }

    public ITypeElement SourceTypeElement
    {
      get { return mySourceTypeElement; }
    }

    public TypeElementDependencyType Type
    {
      get { return myType; }
    }

    public IClrDeclaredElement SourceDeclaredElement
    {
      // Returns null when no source element was given, otherwise whatever the envoy currently
      // resolves as valid.
      get { return mySourceDeclaredElementEnvoy == null ? null : mySourceDeclaredElementEnvoy.GetValidDeclaredElement(); }
    }

    /// <summary>
    /// Resolves the target declared element passed to the constructor the same way, null when none
    /// was passed.
    /// </summary>
    public IClrDeclaredElement TargetScopeElement
    {
      get { return myTargetDeclaredElementEnvoy == null ? null : myTargetDeclaredElementEnvoy.GetValidDeclaredElement(); }
    }

    /// <summary>
    /// Looks up the source type's dependencies in the store and checks whether this dependency is
    /// among the map's values. Returns false when the store has no entry for the source. The check
    /// goes through Equals, so for AggregationDependency any stored aggregation with the same
    /// source and target counts.
    /// </summary>
    public bool IsValid()
    {
      var dependencies = myStore.GetTypeDependencies(mySourceTypeElement);
      if (dependencies == null)
      {
        return false;
      }

      if (dependencies.TargetsToDependenciesMap.Values.Contains(this))
      {
        return true;
      }

      return false;
    }
  }

  /// <summary>
  /// Has no target declared element; only the source declared element is passed to the base.
  /// </summary>
  public class AggregationDependency : TypeElementsDependency
  { 
    /// <summary>
    /// Starts empty and is filled by callers through Fields; it takes no part in equality.
    /// </summary>
    private readonly IList<DeclaredElementOccurrence> myFields = new List<DeclaredElementOccurrence>();

    public AggregationDependency(TypeElementsDependenciesStore store, ITypeElement sourceTypeElement,
      ITypeElement targetTypeElement, IClrDeclaredElement sourceDeclaredElement) :
      base(store, sourceTypeElement, targetTypeElement, TypeElementDependencyType.Aggregation, sourceDeclaredElement, null)
    {
    }

    public IList<DeclaredElementOccurrence> Fields
    {
      get { return myFields; }
    }

    /// <summary>
    /// Equality uses only the source and target types, ignoring the fields and declared elements.
    /// </summary>
    protected bool Equals(AggregationDependency other)
    {
      return Equals(mySourceTypeElement, other.mySourceTypeElement) && Equals(myTargetTypeElement, other.myTargetTypeElement);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
      {
        return false;
      }
      if (ReferenceEquals(this, obj))
      {
        return true;
      }
      // The runtime types must match exactly, so an instance of a derived type never equals a
      // plain AggregationDependency.
      if (obj.GetType() != GetType())
      {
        return false;
      }
      return Equals((AggregationDependency)obj);
    }

    /// <summary>
    /// Consistent with Equals because it combines only the two type elements; a null element counts
    /// as 0, and unchecked lets the multiply by 397 wrap instead of throwing.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        return ((mySourceTypeElement != null ? mySourceTypeElement.GetHashCode() : 0) * 397) ^ (myTargetTypeElement != null ? myTargetTypeElement.GetHashCode() : 0);
      }
    }
  }

  public class InheritanceTypeDependency : TypeElementsDependency
  {
    private readonly bool myIsImmediate;

    /// <summary>
    /// Passes the source and target types themselves as the declared elements; isImmediate defaults
    /// to true.
    /// </summary>
    public InheritanceTypeDependency(TypeElementsDependenciesStore store, ITypeElement sourceTypeElement, ITypeElement targetTypeElement, bool isImmediate = true) :
      base(store, sourceTypeElement, targetTypeElement, TypeElementDependencyType.Inheritance, sourceTypeElement, targetTypeElement)
    {
      myIsImmediate = isImmediate;
    }

    public bool IsImmediate
    {
      get { return myIsImmediate; }
    }
  }

  public class ReturnTypeDependency : TypeElementsDependency
  {
    /// <summary>
    /// Starts empty; callers add the members through TypeMembers.
    /// </summary>
    private readonly IList<ITypeMember> myTypeMembers = new List<ITypeMember>();

    /// <summary>
    /// Passes no declared elements, so SourceDeclaredElement and TargetScopeElement return null.
    /// </summary>
    public ReturnTypeDependency(TypeElementsDependenciesStore store, ITypeElement sourceTypeElement, ITypeElement targetTypeElement) :
      base(store, sourceTypeElement, targetTypeElement, TypeElementDependencyType.ReturnType, null, null)
    {
    }

    public IList<ITypeMember> TypeMembers
    {
      get { return myTypeMembers; }
    }
  }

  /// <summary>
  /// Holds all dependencies of one owner type, keyed by target type, with a set of dependencies for
  /// each target.
  /// </summary>
  public class TypeDependencies
  {
    private readonly ITypeElement myOwner;
    [NotNull] private readonly OneToSetMap<ITypeElement, TypeElementsDependency> myTargetsToDependenciesMap =
      new OneToSetMap<ITypeElement, TypeElementsDependency>();

    public TypeDependencies(ITypeElement owner)
    {
      myOwner = owner;
      // Replaces the map built by the field initializer, so each instance starts with an empty
      // map.
      myTargetsToDependenciesMap = new OneToSetMap<ITypeElement, TypeElementsDependency>();
    }

    public ITypeElement Owner
    {
      get { return myOwner;
      }
    }

    [NotNull]
    public OneToSetMap<ITypeElement, TypeElementsDependency> TargetsToDependenciesMap
    {
      get { return myTargetsToDependenciesMap;
      }
    }
  }
}
