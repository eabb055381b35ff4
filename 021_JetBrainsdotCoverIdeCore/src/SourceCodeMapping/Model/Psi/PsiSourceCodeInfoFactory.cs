using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Common.SignatureDefinitions;
using JetBrains.Common.Util.Navigation;
using JetBrains.dotCover.Workspace.Contract.SourceCodeMapping;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp.DeclaredElements;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.Util;

namespace JetBrains.dotCover.Ide.Core.SourceCodeMapping.Model.Psi
{
  public static class PsiSourceCodeInfoFactory
  {
    /// <summary>
    /// Creates source code info by ReSharper tree node. Tree node itself (i.e. not its parents) contains some element,
    /// that is declared in source code. Usually it is some member, local function or lambda.
    /// </summary>
    public static SourceCodeInfo CreateSourceCodeInfoByTreeNode(ITreeNode treeNode)
    {
      // These hold the info and element of the last lambda passed while climbing, and its Index is
      // filled in once the next enclosing function is reached. previousLambda is reset to null
      // after a local function, so this index step only ever applies to lambdas.
      NestedFunctionInfo previousNestedFunctionInfo = null;
      // Created on first use; it stays null, giving a null NestedFunctionsPath, when no lambda or
      // local function encloses the node.
      Stack<NestedFunctionInfo> nestedFunctionInfos = null;
      IAnonymousMethod previousLambda = null;
      ITreeNode node = treeNode;

      while (node != null)
      {
        IDeclaredElement declaredElement = null;

        // When a node has several declarators, such as a field list, the first declarator stands
        // for the whole node; an empty list leaves the element null.
        if (node is IMultipleDeclaration multipleDeclaration)
        {
          TreeNodeCollection<IMultipleDeclarationMember> declarators = multipleDeclaration.Declarators;
          IMultipleDeclarationMember multipleDeclarationMember = declarators.FirstOrDefault();
          if (multipleDeclarationMember != null)
            declaredElement = multipleDeclarationMember.DeclaredElement;
        }
        else if (node is IDeclaration declaration)
        {
          declaredElement = declaration.DeclaredElement;
        }

        // Nodes that declare nothing are skipped on the way up.
        if (declaredElement == null)
        {
          node = node.Parent;
          continue;
        }

        if (declaredElement is ILocalFunction localFunction)
        {
          var nestedFunctionInfo = new NestedFunctionInfo
          {
            Signature = SignaturePresenter.Full.GetPresentation(localFunction.CreateMethodSignature()),
            ShortName = localFunction.ShortName
          };

          ProcessNestedFunction(ref previousLambda, localFunction, nestedFunctionInfo, ref previousNestedFunctionInfo,
            ref nestedFunctionInfos);
        }
        else if (declaredElement is IAnonymousMethod anonymousMethod)
        {
          // Int32.MaxValue remains the index unless an enclosing method, constructor, field or
          // nested function replaces it.
          var nestedFunctionInfo = new NestedFunctionInfo
          {
            Index = Int32.MaxValue,
            Signature = SignaturePresenter.Full.GetPresentation(anonymousMethod.CreateMethodSignature())
          };

          ProcessNestedFunction(ref previousLambda, anonymousMethod, nestedFunctionInfo, ref previousNestedFunctionInfo,
            ref nestedFunctionInfos);
        }
        else if (declaredElement is ITypeElement typeElement)
        {
          if (typeElement is IInterface)
          {
            return null; // it is useless to trace interface coverage
          }

          // A type reached with no member in between yields a type-only info, with no member name,
          // signature or nested path.
          return new SourceCodeInfo
          {
            AssemblyName = typeElement.GetAssemblyName(),
            TargetFrameworkId = typeElement.GetPlatformId().UniqueString,
            FullyQualifiedTypeName = typeElement.GetFullClrName()
          };
        }
        else if (declaredElement is ITypeMember typeMember)
        {
          ITypeElement containingType = typeMember.GetContainingType();
          if (containingType == null)
            return null; // or something like that. Potentially, this can be a usual delegate declaration

          string shortName        = declaredElement.ShortName;
          IType  implementedTypes = typeMember.GetExplicitlyImplementedInterface();

          // This stays null for members other than methods, constructors and fields whose
          // initializer holds a lambda.
          MethodSignature methodSignature = null;

          if (typeMember is IMethod || typeMember is IConstructor)
          {
            var function = (IFunction) typeMember;
            methodSignature = function.CreateMethodSignature();

            if (previousLambda != null)
            {
              // additionally, we need to identify among other lambdas in our stack (lambdas are stored
              // as an IAnonymousMethod  in method scope
              if (function is IMethod)
              {
                previousNestedFunctionInfo.Index = PsiNestedFunctionSearcher.GetCountOfPrecedingAnonymousMethods(function,
                  previousLambda);
              }
              else
              {
                var constructor = (IConstructor) function;
                // A constructor that chains through this(...) starts from 0. Otherwise it first
                // counts the same-static lambdas in field initializers that match the lambda's
                // signature, and then adds the constructor's own preceding count.
                previousNestedFunctionInfo.Index = constructor.HasThisInitializer()
                  ? 0
                  : PsiNestedFunctionSearcher.GetCountOfAnonymousMethodsInFields(containingType,
                    previousNestedFunctionInfo.Signature, SignaturePresenter.Full, constructor.IsStatic);
                previousNestedFunctionInfo.Index +=
                  PsiNestedFunctionSearcher.GetCountOfPrecedingAnonymousMethods(constructor, previousLambda);
              }
            }
          }
          else if (typeMember is IField field)
          {
            // A field without a lambda yields the containing type with a null member name.
            if (previousLambda == null)
            {
              shortName = null;
            }
            else
            {
              //particular constructor can reference this field.
              IConstructor constructor = containingType.Constructors.FirstOrDefault(c => c.IsStatic == field.IsStatic);
              // A lambda in a field initializer is assigned to the first constructor of the same
              // static-ness, since field initializers run inside constructors.
              if (constructor != null)
              {
                shortName = constructor.ShortName;
                methodSignature = constructor.CreateMethodSignature();
              }
              else
              {
                // When no such constructor is declared, the implicit .cctor or .ctor is named and
                // given a parameterless void signature.
                shortName = field.IsStatic ? ".cctor" : ".ctor";
                methodSignature = CreateDefaultConstructorSignature(containingType);
              }

              // Here the index counts only lambdas in field initializers of the same static-ness.
              previousNestedFunctionInfo.Index =
                PsiNestedFunctionSearcher.GetCountOfPrecedingAnonymousMethodsInFields(containingType, previousLambda,
                  field.IsStatic);
            }
          }

          // Stack ToArray lists the last pushed item first, so NestedFunctionsPath runs from the
          // outermost nested function to the innermost.
          var typeInfo = new SourceCodeInfo
          {
            AssemblyName = containingType.GetAssemblyName(),
            TargetFrameworkId = containingType.GetPlatformId().UniqueString,
            FullyQualifiedTypeName = containingType.GetFullClrName(),
            TypeMemberName = shortName,
            MethodSignature = SignaturePresenter.Full.GetPresentation(methodSignature),
            NestedFunctionsPath = nestedFunctionInfos?.ToArray()
          };
          // This is set only for explicit interface implementations, so the interface becomes part
          // of the member's identity.
          if (implementedTypes != null)
            typeInfo.ExplicitlyImplementedInterfaceSignature =
              SignaturePresenter.Full.GetPresentation(PsiSignaturesFactory.CreateTypeSignature(implementedTypes));

          return typeInfo;
        }

        node = node.Parent;
      }

      // The climb reached the root without meeting a type or a type member.
      return null;
    }
    
    /// <summary>
    /// Uses the new function as the scope for the index of the lambda just left, then pushes the
    /// new info and makes it the previous one.
    /// </summary>
    private static void ProcessNestedFunction(
      ref IAnonymousMethod previousLambda,
      IParametersOwner nestedFunction,
      NestedFunctionInfo nestedFunctionInfo,
      ref NestedFunctionInfo previousNestedFunctionInfo,
      ref Stack<NestedFunctionInfo> nestedFunctionInfos)
    {
      if (previousLambda != null)
      {
        previousNestedFunctionInfo.Index =
          PsiNestedFunctionSearcher.GetCountOfPrecedingAnonymousMethods(nestedFunction, previousLambda);
      }

      if (nestedFunctionInfos == null)
        nestedFunctionInfos = new Stack<NestedFunctionInfo>();

      nestedFunctionInfos.Push(nestedFunctionInfo);

      // A local function yields null here, so no later step sets a lambda-count index on a local
      // function's info.
      previousLambda = nestedFunction as IAnonymousMethod;
      previousNestedFunctionInfo = nestedFunctionInfo;
    }

    private static MethodSignature CreateDefaultConstructorSignature(ITypeElement containingType)
    {
      // Describes a void, parameterless function with an empty string array and the containing
      // type's info. Each part is wrapped in a Getter and is only evaluated when it is read.
      return new MethodSignature(
        new Getter<FunctionSignature>(() =>
          new FunctionSignature(
            new Getter<TypeSignature>(
              () => containingType.Module.GetPredefinedType().Void.CreateTypeSignature()),
            new Getter<ParameterSignature[]>(() => EmptyArray<ParameterSignature>.Instance))),
        new Getter<string[]>(() => EmptyArray<string>.Instance),
        new Getter<TypeInfoSignature>(() => containingType.CreateTypeInfoSignature())
      );
    }
    
    /// <summary>
    /// Wrapper class which passes a delegate as a parameter of type IGetter
    /// </summary>
    /// <typeparam name="T">Type of the returning argument</typeparam>
    private class Getter<T> : IGetter<T>
    {
      private readonly Func<T> myGetter;

      public Getter(Func<T> getter)
      {
        myGetter = getter;
      }
      
      /// <summary>
      /// Runs the delegate again on every call, with nothing cached.
      /// </summary>
      public T Get()
      {
        return myGetter();
      }
    }
  }
}
