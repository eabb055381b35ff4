/*
 * Builds the dependency data for a set of type elements into a TypeElementsDependenciesStore:
 * inheritance, constructor injection, field and event aggregation, member return types, attribute
 * usages and references found inside member bodies. Execute needs read access already held and
 * queues one job per valid target on a task barrier bound to the solution lifetime, with
 * cancellation taken from the progress indicator. Each job first removes the target's old
 * dependencies and resolves signature references in its source files, then walks its members
 * (recursing into nested types), its extends list and its own attributes. A set of constructor
 * parameter type elements is shared through one type's member walk, so constructor bodies skip
 * references to types that constructors already inject. Progress updates from parallel jobs go
 * through one static lock.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Progress;
using JetBrains.Application.Threading;
using JetBrains.Application.Threading.Tasks;
using JetBrains.Metadata.Reader.API;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Feature.Services.Navigation.ReferencedCode;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Files;
using JetBrains.ReSharper.Psi.Impl;
using JetBrains.ReSharper.Psi.Modules;
using JetBrains.ReSharper.Psi.Resolve;
using JetBrains.ReSharper.Psi.Search;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.Psi.Util;
using JetBrains.Util.DataStructures;
using JetBrains.ReSharper.Feature.Services.IoC;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeElementsDependencies
{
  ////////////////////////////////////////////////////////////////////////////////////////////////////
  /// <summary>   Type dependencies searcher. </summary>
  ////////////////////////////////////////////////////////////////////////////////////////////////////
  [SolutionComponent]
  public class TypeDependenciesSearcher
  {
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>   The solution. </summary>
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    private readonly ISolution mySolution;

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>   The locks. </summary>
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    private readonly IShellLocks myLocks;

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>   The default reference visitor. </summary>
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    private ISearchReferenceVisitor myDefaultReferenceVisitor;

    /// <summary>
    /// The finder.
    /// </summary>
    private readonly JetBrains.ReSharper.Psi.Search.IFinder myFinder;

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>   Initializes a new instance of the TypeDependenciesSearcher class. </summary>
    /// <param name="solution">   The solution. </param>
    /// <param name="locks">      The locks. </param>
    /// <param name="iocService"> The IoC service. </param>
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    public TypeDependenciesSearcher(ISolution solution, IShellLocks locks, InversionOfControlService iocService)
    {
      mySolution = solution;
      myLocks = locks;

      myFinder = mySolution.GetPsiServices().AsyncFinder;
      myDefaultReferenceVisitor = LanguageManager.Instance.GetService<ISearchReferenceVisitor, KnownLanguage>();
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>   Executes the given store. </summary>
    /// <param name="store">              The store. </param>
    /// <param name="targets">            The targets. </param>
    /// <param name="progressIndicator">  The progress indicator. </param>
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    public void Execute(TypeElementsDependenciesStore store, ICollection<ITypeElement> targets, IProgressIndicator progressIndicator)
    {
      // The jobs below read PSI and resolve references, so the caller must already hold read
      // access; the assertion fails at once instead of letting jobs run without it.
      myLocks.AssertReadAccessAllowed();

      // Inside this scope, interruption checks made by PSI operations consult
      // progressIndicator.IsCanceled, so cancelling the indicator can stop the work in progress.
      using (new InterruptableActivityCookie(() => progressIndicator.IsCanceled))
      {
        // The barrier is bound to the solution lifetime; the enqueued jobs are gathered when this
        // using block ends, before Stop is called below.
        using (var tasks = myLocks.Tasks.CreateBarrier(mySolution.GetLifetime()))
        {
          // The total equals targets.Count, counting invalid targets that get no job; with five
          // targets of which one is invalid, only four Advance calls happen.
          progressIndicator.Start(targets.Count);
          progressIndicator.TaskName = "Processing type elements";

          foreach (var target in targets)
          {
            // Elements that are no longer valid get no job and add nothing to the store.
            if (target.IsValid())
            {
              // Each target runs in its own job, so several targets may be processed concurrently;
              // the foreach variable gives every lambda its own target.
              tasks.EnqueueJob(() =>
                                 {
                                   ProcessSingleTypeElement(target, store);
                                   // Jobs finish on different threads, so the static lock keeps
                                   // the item text and the advance of one job together and
                                   // serializes access to the indicator.
                                   lock (ourLockObj)
                                   {
                                     progressIndicator.CurrentItemText = target.ShortName;

                                     progressIndicator.Advance();
                                   }
                                 }, UniversalModuleReferenceContext.Instance);
            }
          }
        }
      }

      // Runs after the barrier block has closed, so the indicator stops once the queued work is
      // gathered, or when cancellation leaves the block.
      progressIndicator.Stop();
    }

    /// <summary>
    /// Processes the single type element.
    /// </summary>
    /// <param name="target">The target.</param>
    /// <param name="store">The store.</param>
    private void ProcessSingleTypeElement(ITypeElement target, TypeElementsDependenciesStore store)
    {
      // Clearing first makes a repeated run for the same target replace its previous results
      // instead of adding to them; nested types clear their own entries when recursed into.
      store.RemoveTypeDependencies(target);

      // A type with several source files, such as a partial class, gets each file resolved; a type
      // with no source files skips this loop.
      var sourceFiles = target.GetSourceFiles();
      foreach (var sourceFile in sourceFiles)
      {
        var primaryPsiFile = sourceFile.GetPrimaryPsiFile();
        // Every source file of the type must have a primary PSI file; otherwise the assertion
        // fails and the job stops.
        Assertion.AssertNotNull(primaryPsiFile, "primaryPsiFile");
 
        new AllNonQualifiedSignatureReferencesResolver().Process(primaryPsiFile);
      }

      // this set holds the type elements of all constructor parameters; references to them are excluded
      // from the inspection of constructor bodies.
      var allCtorParameters = new JetHashSet<IClrDeclaredElement>();

      // Members are walked in GetMembers order; each constructor reached adds its parameter types
      // to allCtorParameters, so a later constructor's body also skips types injected by earlier
      // ones.
      foreach (var targetTypeMember in target.GetMembers())
      {
        ProcessSingleTypeMember(targetTypeMember, target, store, allCtorParameters);
      }
      // The extends list and the type's own attributes are handled after all members.
      ProcessExtendsList(target, store);
      ProcessAttributes(target, store, target);
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>   Processes the attributes. </summary>
    /// <param name="attributesOwner">        The attributes owner. </param>
    /// <param name="store">                  The store. </param>
    /// <param name="ownerTypeElement">       The owner type element. </param>
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    private void ProcessAttributes(IAttributesOwner attributesOwner, TypeElementsDependenciesStore store, ITypeElement ownerTypeElement)
    {
      // false asks only for attributes declared on this owner, not inherited ones.
      var attributeInstances = attributesOwner.GetAttributeInstances(false);
      foreach (var attributeInstance in attributeInstances)
      {
        var attributeType = attributeInstance.GetAttributeType();
        var attributeTypeElement = attributeType.GetTypeElement();
        if (attributeTypeElement != null)
        {
          // The occurrence points at the owning type, not at the attribute syntax; member
          // attributes also arrive here with the owning type, so their usages are attributed to
          // the type as well.
          var occurrence = new DeclaredElementOccurrence(ownerTypeElement, OccurrenceType.Occurrence);

          // Attribute usages pass true as the last argument, while references from member bodies
          // and base type arguments pass false.
          store.AddUsage(ownerTypeElement, attributeTypeElement, occurrence, true);
        }

        foreach (var namedParameter in attributeInstance.NamedParameters())
        {
          // Named parameters are name/value pairs; only the value is inspected.
          ProcessAttributeParameter(namedParameter.Second, store, ownerTypeElement);
        }
        foreach (var positionParameter in attributeInstance.PositionParameters())
        {
          ProcessAttributeParameter(positionParameter, store, ownerTypeElement);
        }
      }
    }

    /// <summary>
    /// Processes the attribute parameter.
    /// </summary>
    /// <param name="attributeValue">The attribute value.</param>
    /// <param name="store">The store.</param>
    /// <param name="ownerTypeElement">The owner type element.</param>
    private void ProcessAttributeParameter(AttributeValue attributeValue,
                                             TypeElementsDependenciesStore store,
                                             ITypeElement ownerTypeElement)
    {
      // For an array value, the array's element type is recorded, not the individual items; an
      // array and a typeof value are checked independently, not as else-if.
      if (attributeValue.IsArray)
      {
        var arrayType = attributeValue.ArrayType;
        if (arrayType != null)
        {
          var elementType = arrayType.ElementType;
          var declaredType = elementType.GetScalarType();
          if (declaredType != null)
          {
            var paramTypeEl = declaredType.GetTypeElement();
            if (paramTypeEl != null)
            {
              var occurrence = new DeclaredElementOccurrence(ownerTypeElement, OccurrenceType.Occurrence);

              store.AddUsage(ownerTypeElement, paramTypeEl, occurrence, true);
            }
          }
        }
      }
      // A typeof argument records a usage of the type it names, when that type has a type element.
      if (attributeValue.IsType)
      {
        var typeValue = attributeValue.TypeValue;
        if (typeValue != null)
        {
          var declaredType = typeValue.GetScalarType();
          if (declaredType != null)
          {
            var paramTypeEl = declaredType.GetTypeElement();
            if (paramTypeEl != null)
            {
              var occurrence = new DeclaredElementOccurrence(ownerTypeElement, OccurrenceType.Occurrence);

              store.AddUsage(ownerTypeElement, paramTypeEl, occurrence, true);
            }
          }
        }
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>   Processes the extends list. </summary>
    /// <param name="sourceTypeElement">      The source type element. </param>
    /// <param name="store">                  The store. </param>
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    private void ProcessExtendsList(ITypeElement sourceTypeElement, TypeElementsDependenciesStore store)
    {
      // The set supports the membership checks in the two loops below and drops any duplicate
      // supertype.
      var immediateSuperTypes = sourceTypeElement.GetSuperTypes().ToHashSet();
      foreach (var immediateSuperType in immediateSuperTypes)
      {
        var parentTypeElement = immediateSuperType.GetTypeElement();
        // System.Object is skipped, so classes that only extend it get no inheritance edge.
        if (parentTypeElement != null && !parentTypeElement.IsObjectClass())
        {
          // Direct supertypes become Inheritance dependencies, with the source and parent types
          // passed again as the two trailing arguments.
          var dependency = new TypeElementsDependency(
            store,
            sourceTypeElement,
            parentTypeElement,
            TypeElementDependencyType.Inheritance, sourceTypeElement, parentTypeElement);
          store.AddDependency(sourceTypeElement, dependency);
        }
      }

      // This second pass looks inside each direct supertype; for class A : List<B>, the visitor
      // reaches List<B>, which is skipped as a direct supertype, and B, which gets a usage with
      // its occurrence on A.
      foreach (var immediateSuperType in immediateSuperTypes)
      {
        var typeUsagesVisitor = new DelegatingTypeVisitor
          {
            ProcessDeclaredType = declaredType =>
            {
              if (immediateSuperTypes.Contains(declaredType))
              {
                // skip immediate super types which have already been added via TypeElementsDependency (they
                // will be added as a usage within AddDependency method)
                return;
              }

              var typeElement = declaredType.GetTypeElement();
              if (typeElement == null)
              {
                return;
              }

              var occurrence = new DeclaredElementOccurrence(sourceTypeElement, OccurrenceType.Occurrence);

              store.AddUsage(sourceTypeElement, typeElement, occurrence, false);
            }
          };
        immediateSuperType.Accept(typeUsagesVisitor);
      }

      // All supertypes, direct and indirect, are fetched; for C : B and B : A, B was handled above
      // and A gets the dependency below.
      var allSuperTypes = TypeElementUtil.GetAllSuperTypes(sourceTypeElement);
  
      // reference dependency to indirect base types
      foreach (var superType in allSuperTypes)
      {
        if (!immediateSuperTypes.Contains(superType))
        {
          var parentTypeElement = superType.GetTypeElement();
          if (parentTypeElement != null)
          {
            // Indirect base types get an InheritanceTypeDependency with false, separate from the
            // Inheritance edges of direct supertypes.
            var dependency = new InheritanceTypeDependency(store, sourceTypeElement, parentTypeElement, false);
            store.AddDependency(sourceTypeElement, dependency);
          }
        }
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>   Query if 'element' is compiler generated. </summary>
    /// <param name="element">  The element. </param>
    /// <returns>   true if compiler generated, false if not. </returns>
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    internal static bool IsCompilerGenerated(IDeclaredElement element)
    {
      // An element that is not an attributes owner is never treated as compiler generated; false
      // asks only for the attribute declared on the element itself.
      var attributesOwner = element as IAttributesOwner;
      return attributesOwner != null && attributesOwner.HasAttributeInstance(PredefinedType.COMPILER_GENERATED_ATTRIBUTE_CLASS, false);
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>   Processes the single type member. </summary>
    /// <param name="targetTypeMember">       The target type member. </param>
    /// <param name="ownerTypeElement">       The owner type element. </param>
    /// <param name="store">                  The store. </param>
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    private void ProcessSingleTypeMember(ITypeMember targetTypeMember, ITypeElement ownerTypeElement, TypeElementsDependenciesStore store, JetHashSet<IClrDeclaredElement> allCtorParameters)
    {
      // skip anything from compiler (e.g. anything with CompilerGenerated attribute)
      if (IsCompilerGenerated(targetTypeMember))
      {
        return;
      }

      // The order of the checks matters: fields and events return early, while nested types and
      // all other members continue further down.
      var field = targetTypeMember as IField;
      if (field != null)
      {
        if (field.IsField) // only interested in actual fields, not in enum members, event, etc.
        {
          ProcessField(field, ownerTypeElement, store);
        }
        // An IField that is not a real field returns here without adding anything.
        return;
      }

      var @event = targetTypeMember as IEvent;
      if (@event != null)
      {
        ProcessEvent(@event, ownerTypeElement, store);
        return;
      }

      // A nested type is processed fully, clearing its own entries and starting a fresh
      // constructor parameter set. No return follows, so it also goes on to
      // ProcessMethodOrProperty.
      var typeElement = targetTypeMember as ITypeElement;
      if (typeElement != null)
      {
        ProcessSingleTypeElement(typeElement, store);
      }

      ProcessMethodOrProperty(targetTypeMember, ownerTypeElement, store, allCtorParameters);
    }

    /// <summary>
    /// Processes the event.
    /// </summary>
    /// <param name="event">The event.</param>
    /// <param name="ownerTypeElement">The owner type element.</param>
    /// <param name="store">The store.</param>
    private void ProcessEvent(IEvent @event, ITypeElement ownerTypeElement, TypeElementsDependenciesStore store)
    {
      // An event is treated exactly like a field, so its delegate type becomes an aggregation of
      // the owner.
      ProcessField(@event, ownerTypeElement, store);
    }

    /// <summary>
    /// Processes the field.
    /// </summary>
    /// <param name="field">The field.</param>
    /// <param name="ownerTypeElement">The owner type element.</param>
    /// <param name="store">The store.</param>
    private void ProcessField(ITypeMember field, ITypeElement ownerTypeElement, TypeElementsDependenciesStore store)
    {
      // Collects the distinct type elements that appear anywhere in the member's type, including
      // generic arguments.
      var usedTypeElementsSet = new JetHashSet<ITypeElement>();
      var fieldType = field.Type();
      if (fieldType == null)
      {
        return;
      }

      // The aggregated type is the type itself or an array's element type; for List<Foo> items it
      // is List, for Foo[] arr it is Foo.
      var returnTypeElement = GetReturnTypeElement(fieldType);
      if (returnTypeElement != null)
      {
        var occurrence = new DeclaredElementOccurrence(field, OccurrenceType.Occurrence);

        store.AddAggregation(ownerTypeElement, returnTypeElement, occurrence, field);
      }

      // The visitor reaches declared types nested in the field type; for List<Foo>, both List and
      // Foo end up in the set.
      fieldType.Accept(new DelegatingTypeVisitor { ProcessDeclaredType = dt =>
        {
          var declaredTypeElement = dt.GetTypeElement();
          if (declaredTypeElement != null)
          {
            usedTypeElementsSet.Add(declaredTypeElement);
          }
        }
      });

      foreach (var usedTypeElement in usedTypeElementsSet)
      {
        // The aggregated type is not also recorded as a plain usage; each other type, such as Foo
        // in List<Foo>, gets both a usage and a UsagesDependency.
        if (!usedTypeElement.Equals(returnTypeElement))
        {
          var occurrence = new DeclaredElementOccurrence(field, OccurrenceType.Occurrence);

          store.AddUsage(ownerTypeElement, usedTypeElement, occurrence, false);
          var dependency = new UsagesDependency(store, ownerTypeElement, usedTypeElement);
          store.AddDependency(ownerTypeElement, dependency);
        }
      }

      // Declarations are only present for source members; their bodies and initializers are
      // scanned for references, and the member's attributes are read.
      var declarations = field.GetDeclarations();
      foreach (var declaration in declarations)
      {
        ProcessTypeMemberBodyAndAttrs(declaration, ownerTypeElement, store, field);
      }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>   Gets return type element. </summary>
    /// <param name="fieldType">  Type of the field. </param>
    /// <returns>   The return type element. </returns>
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    private static ITypeElement GetReturnTypeElement(IType fieldType)
    {
      // A declared type gives its own element; an array gives its element only when that element
      // is directly a declared type, so Foo[][] yields null because its element is another array.
      var declaredType = fieldType as IDeclaredType;
      if (declaredType != null)
      {
        var typeElement = declaredType.GetTypeElement();
        if (typeElement != null)
        {
          return typeElement;
        }
      }
      var arrayType = fieldType as IArrayType;
      if (arrayType != null)
      {
        var elementScalarType = arrayType.ElementType as IDeclaredType;
        if (elementScalarType != null)
        {
          var typeElement = elementScalarType.GetTypeElement();
          if (typeElement != null)
          {
            return typeElement;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Processes the method or property.
    /// </summary>
    /// <param name="targetTypeMember">The target type member.</param>
    /// <param name="ownerTypeElement">The owner type element.</param>
    /// <param name="store">The store.</param>
    /// <param name="parameters">The type elements of all constructor parameters.</param>
    private void ProcessMethodOrProperty(ITypeMember targetTypeMember, ITypeElement ownerTypeElement, TypeElementsDependenciesStore store, JetHashSet<IClrDeclaredElement> parameters)
    {
      // Void and missing types add no return type; any other member with a resolvable type records
      // it, for example a property of type Foo[] records Foo.
      var memberType = targetTypeMember.Type();
      if (memberType != null && !memberType.IsVoid())
      {
        var returnTypeElement = GetReturnTypeElement(memberType);
        if (returnTypeElement != null)
        {
          store.AddReturnType(ownerTypeElement, returnTypeElement, targetTypeMember);
        }
      }
      var declarations = targetTypeMember.GetDeclarations();
      foreach (var declaration in declarations)
      {
        // Each declaration is routed by what it declares: constructors get injection handling and
        // parameter skipping, other members only the body and attribute scan.
        var ctor = declaration.DeclaredElement as IConstructor;
        if (ctor != null)
        {
          ProcessCtor(declaration, ownerTypeElement, store, ctor, parameters);
        }
        else
        {
          ProcessTypeMemberBodyAndAttrs(declaration, ownerTypeElement, store, targetTypeMember);
        }
      }
    }

    /// <summary>
    /// Processes the type member body and attributes.
    /// </summary>
    /// <param name="declaration">The declaration.</param>
    /// <param name="ownerTypeElement">The owner type element.</param>
    /// <param name="store">The store.</param>
    /// <param name="member">The member.</param>
    private void ProcessTypeMemberBodyAndAttrs([NotNull] IDeclaration declaration, ITypeElement ownerTypeElement, TypeElementsDependenciesStore store, IClrDeclaredElement member)
    {
      // check references inside method's body
      new RecursiveReferenceProcessor(
          reference =>
          {
            // sometimes references point to nowhere, e.g. in auto-impled properties
            if (!reference.GetDocumentRange().IsValid())
            {
              // References with an invalid document range are skipped before resolving, so they
              // add no occurrence.
              return;
            }

            var referencedElement = reference.Resolve().DeclaredElement as IClrDeclaredElement;
            if(referencedElement == null)
            {
              return;
            }

            // A reference to a member counts as a use of its containing type; calling Foo.Bar()
            // records Foo. References that resolve to no CLR element or no type are dropped.
            var typeElement = referencedElement as ITypeElement ?? referencedElement.GetContainingType();
            if (typeElement == null)
            {
              return;
            }

            // References to the owner type itself are ignored; nested types are distinct elements
            // and still count as uses.
            if (DeclaredElementEqualityComparer.TypeElementComparer.Equals(typeElement, ownerTypeElement))
            {
              return;
            }

            // Unlike attribute usages, this occurrence carries the reference, so it points at the
            // location in the body.
            var occurrence = new ReferenceOccurrence(reference, referencedElement, OccurrenceType.Occurrence);
            store.AddUsage(ownerTypeElement, typeElement, occurrence, false);
          }).Process(declaration);

      // The member's own attributes are recorded after its body; their usages are attributed to
      // the owning type.
      var attributesOwner = member as IAttributesOwner;
      if (attributesOwner != null)
      {
        ProcessAttributes(attributesOwner, store, ownerTypeElement);
      }
    }

    /// <summary>
    /// Processes the ctor.
    /// </summary>
    /// <param name="declaration">The declaration.</param>
    /// <param name="ownerTypeElement">The owner type element.</param>
    /// <param name="store">The store.</param>
    /// <param name="ctor">The ctor.</param>
    /// <param name="allCtorParameters">The type elements of all constructor parameters.</param>
    private void ProcessCtor(IDeclaration declaration, ITypeElement ownerTypeElement, TypeElementsDependenciesStore store, IConstructor ctor, JetHashSet<IClrDeclaredElement> allCtorParameters)
    {
      // Each parameter type is visited in full, so IEnumerable<IFoo> yields injections of both
      // IEnumerable and IFoo.
      var ctorParameters = ctor.Parameters.ToList();
      foreach (var ctorParameter in ctorParameters)
      {
        var pType = ctorParameter.Type;
        var typeUsagesVisitor = new DelegatingTypeVisitor
        {
          ProcessDeclaredType = dt =>
          {
            var typeElement = dt.GetTypeElement();
            // Only the first constructor to mention a type adds the Injection dependency; with two
            // constructors both taking ILogger, one dependency is added, with the first
            // constructor as its source.
            if (typeElement != null && !allCtorParameters.Contains(typeElement))
            {
              allCtorParameters.Add(typeElement);


              var dependency = new TypeElementsDependency(store,
                ownerTypeElement,
                typeElement, 
                TypeElementDependencyType.Injection,
                ctor,
                typeElement);
              store.AddDependency(ownerTypeElement, dependency);
            }
          }
        };
        pType.Accept(typeUsagesVisitor);
      }

      // check references inside method's body
      new RecursiveReferenceProcessor(
          reference =>
          {
            // sometimes references point to nowhere, e.g. in auto-impled properties
            if (!reference.GetDocumentRange().IsValid())
            {
              return;
            }

            var referencedElement = reference.Resolve().DeclaredElement as IClrDeclaredElement;
            if (referencedElement == null)
            {
              return;
            }

            // References that resolve to an injected type element are skipped, so naming ILogger
            // in the body adds nothing. A call to a method on it resolves to the method, so it
            // still records a usage of its containing type.
            if (allCtorParameters.Contains(referencedElement))
            {
              return;
            }

            var typeElement = referencedElement as ITypeElement ?? referencedElement.GetContainingType();
            if (typeElement == null)
            {
              return;
            }

            // As in member bodies, references back to the owner type add no usage.
            if (DeclaredElementEqualityComparer.TypeElementComparer.Equals(typeElement, ownerTypeElement))
            {
              return;
            }

            var occurrence = new ReferenceOccurrence(reference, referencedElement, OccurrenceType.Occurrence);
            store.AddUsage(ownerTypeElement, typeElement, occurrence, false);
          }).Process(declaration);

      // Constructor attributes are read after the parameters and body, like those of other
      // members.
      ProcessAttributes(ctor, store, ownerTypeElement);
    }

    /// <summary>
    /// Static, so one lock is shared by every instance and every job; it guards only the progress
    /// updates.
    /// </summary>
    private static readonly object ourLockObj = new object();
  }
}
