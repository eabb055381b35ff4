/*
 * Collects, for each source type element, the dependencies found while analysing a scope, grouped
 * by target type element, along with the set of elements to show on the diagram. Each Add method
 * finds or creates the source's TypeDependencies row. It then reuses the existing dependency of
 * the matching kind for that target, or adds a new one, and appends the occurrence, field or
 * member to it. Repeated calls for the same source and target therefore build up one dependency
 * object per kind. Every method that touches the row dictionary does so under one static lock.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Psi;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeElementsDependencies
{
  /// <summary>
  /// Main component responssible for collecting and aggregating all the dependencies inside each given analyzed scope.
  /// </summary>
  public class TypeElementsDependenciesStore
  {
    /// <summary>
    /// Static, so all store instances share this one lock, not just calls on the same store.
    /// </summary>
    private static readonly object ourLockObj = new object();

    private readonly Dictionary<ITypeElement, TypeDependencies> myTypeElementsStore = new Dictionary<ITypeElement, TypeDependencies>();
    private JetHashSet<ITypeElement> myDisplayTypeElements;

    public TypeElementsDependenciesStore([NotNull] IEnumerable<ITypeElement> targets)
    {
      // Type parameters are dropped and each element must be valid; duplicates collapse because
      // the result is a hash set.
      myDisplayTypeElements = targets
          .Where(
              element =>
              {
                Assertion.Assert(element.IsValid(), "element");
                return !(element is ITypeParameter);
              })
          .ToHashSet();
    }

    /// <summary>
    /// Gets all the <see cref="ITypeElement">dependency indicators</see> that should actually be displayed on diagram.
    /// </summary>
    public JetHashSet<ITypeElement> DisplayTypeElements
    {
      get { return myDisplayTypeElements; }
      internal set { myDisplayTypeElements = value; }
    }

    /// <summary>
    /// For dependency kinds that have no Add* helper below; usage dependencies go through AddUsage.
    /// </summary>
    public void AddDependency(ITypeElement sourceTypeElement, [NotNull] TypeElementsDependency dependency)
    {
      Assertion.AssertNotNull(!(dependency is UsagesDependency), "Use AddUsage api for usagesDependency");
      lock (ourLockObj)
      {
        TypeDependencies typeDependenciesByRow = myTypeElementsStore.TryGetValue(sourceTypeElement);
        if (typeDependenciesByRow == null)
        {
          typeDependenciesByRow = new TypeDependencies(sourceTypeElement);
          myTypeElementsStore.Add(sourceTypeElement, typeDependenciesByRow);
        }

        // No existing dependency is looked up here, so each call adds another entry under the same
        // target.
        typeDependenciesByRow.TargetsToDependenciesMap.Add(dependency.TargetTypeElement, dependency);
      }
    }

    /// <summary>
    /// Returns null when nothing has been recorded for the element as a source.
    /// </summary>
    [CanBeNull]
    public TypeDependencies GetTypeDependencies(ITypeElement typeElement)
    {
      TypeDependencies typeDependencies;
      lock (ourLockObj)
      {
        typeDependencies = myTypeElementsStore.TryGetValue(typeElement);
      }
      return typeDependencies;
    }

    public void AddUsage(
        ITypeElement ownerTypeElement,
        ITypeElement targetTypeElement,
        IOccurrence occurrence,
        bool isAttributeDependency = false)
    {
      // Usages of predefined types are ignored before any row is created, so such a target never
      // appears in GetTargets.
      if (PredefinedType.IsPredefinedType(targetTypeElement.GetClrName()))
        return;

      lock (ourLockObj)
      {
        TypeDependencies typeDependenciesByRow = myTypeElementsStore.TryGetValue(ownerTypeElement);
        if (typeDependenciesByRow == null)
        {
          typeDependenciesByRow = new TypeDependencies(ownerTypeElement);
          myTypeElementsStore.Add(ownerTypeElement, typeDependenciesByRow);
        }

        // AttributeUsageDependency derives from UsagesDependency, so it matches here too. If a
        // plain usage of a target is recorded first, a later attribute usage of that target joins
        // the plain dependency, and no AttributeUsageDependency is created for the pair.
        UsagesDependency usageDependencyByType = typeDependenciesByRow.TargetsToDependenciesMap[targetTypeElement]
            .FirstOrDefault(dependency => dependency as UsagesDependency != null) as UsagesDependency;
        if (usageDependencyByType == null)
        {
         usageDependencyByType = isAttributeDependency ? new AttributeUsageDependency(this, ownerTypeElement, targetTypeElement) : new UsagesDependency(this, ownerTypeElement, targetTypeElement);
          typeDependenciesByRow.TargetsToDependenciesMap.Add(targetTypeElement, usageDependencyByType);
        }

        // Occurrences are appended as they arrive, so the list grows by one per call, even for a
        // repeated occurrence.
        usageDependencyByType.Usages.Add(occurrence);
      }
    }

    /// <summary>
    /// Groups the field occurrences by which the owner holds the target into one
    /// AggregationDependency per owner and target pair.
    /// </summary>
    public void AddAggregation(
     ITypeElement ownerTypeElement,
     ITypeElement targetTypeElement,
     DeclaredElementOccurrence occurrence,
     ITypeMember field)
    {
      lock (ourLockObj)
      {
        TypeDependencies typeDependenciesByRow = myTypeElementsStore.TryGetValue(ownerTypeElement);
        if (typeDependenciesByRow == null)
        {
          typeDependenciesByRow = new TypeDependencies(ownerTypeElement);
          myTypeElementsStore.Add(ownerTypeElement, typeDependenciesByRow);
        }

        AggregationDependency usageDependencyByType = typeDependenciesByRow.TargetsToDependenciesMap[targetTypeElement].FirstOrDefault(dependency => dependency as AggregationDependency != null) as AggregationDependency;
        if (usageDependencyByType == null)
        {
          // The field is only used when the dependency is first created; later calls for the same
          // pair add their occurrence but keep this field.
          usageDependencyByType = new AggregationDependency(this, ownerTypeElement, targetTypeElement, field);
          typeDependenciesByRow.TargetsToDependenciesMap.Add(targetTypeElement, usageDependencyByType);
        }

        usageDependencyByType.Fields.Add(occurrence);
      }
    }

    /// <summary>
    /// Collects in one ReturnTypeDependency each member of the owner whose return type is the given
    /// element.
    /// </summary>
    public void AddReturnType(ITypeElement ownerTypeElement, ITypeElement returnTypeElement, ITypeMember containingTypeMember)
    {
      lock (ourLockObj)
      {
        TypeDependencies typeDependenciesByRow = myTypeElementsStore.TryGetValue(ownerTypeElement);
        if (typeDependenciesByRow == null)
        {
          typeDependenciesByRow = new TypeDependencies(ownerTypeElement);
          myTypeElementsStore.Add(ownerTypeElement, typeDependenciesByRow);
        }

       ReturnTypeDependency returnTypeDependencyByType = typeDependenciesByRow.TargetsToDependenciesMap[returnTypeElement]
           .FirstOrDefault(dependency => dependency as ReturnTypeDependency != null) as ReturnTypeDependency;
        if (returnTypeDependencyByType == null)
        {
          returnTypeDependencyByType = new ReturnTypeDependency(this, ownerTypeElement, returnTypeElement);
          typeDependenciesByRow.TargetsToDependenciesMap.Add(returnTypeElement, returnTypeDependencyByType);
        }

        returnTypeDependencyByType.TypeMembers.Add(containingTypeMember);
      }
    }

    /// <summary>
    /// Removes only the row keyed by this element as a source; dependencies in other rows that
    /// target it stay.
    /// </summary>
    public void RemoveTypeDependencies(ITypeElement target)
    {
      lock (ourLockObj)
      {
        myTypeElementsStore.Remove(target);
      }
    }

    /// <summary>
    /// Returns an empty list when the element has no row; otherwise returns the target keys of its
    /// row.
    /// </summary>
    public IEnumerable<ITypeElement> GetTargets(ITypeElement typeElement)
    {
      lock (ourLockObj)
      {
        return !myTypeElementsStore.ContainsKey(typeElement)
            ? EmptyList<ITypeElement>.Instance
            : myTypeElementsStore[typeElement].TargetsToDependenciesMap.Keys;
      }
    }
  }
}
