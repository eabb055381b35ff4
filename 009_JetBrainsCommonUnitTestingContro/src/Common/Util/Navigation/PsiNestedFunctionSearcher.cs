using System.Collections.Generic;
using System.Linq;
using JetBrains.Common.SignatureDefinitions;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp.DeclaredElements;
using JetBrains.ReSharper.Psi.Tree;

namespace JetBrains.Common.Util.Navigation
{
  /// <summary>
  /// Counts lambdas the way a compiler numbers them: a lambda is told apart from the lambdas of the same signature that
  /// come before it directly in the same function (not inside a nested one); a constructor runs the lambdas of the
  /// field initializers of its static-ness first.
  /// </summary>
  public static class PsiNestedFunctionSearcher
  {
    public static int GetCountOfPrecedingAnonymousMethods(IParametersOwner function, IAnonymousMethod lambda)
    {
      var lambdaDeclaration = lambda.GetDeclarations().First();
      var signature = SignaturePresenter.Full.GetPresentation(lambda.CreateMethodSignature());
      return function.GetDeclarations()
        .SelectMany(declaration => GetDirectLambdas(declaration))
        .Count(declaration => declaration.GetTreeTextRange().StartOffset.Offset < lambdaDeclaration.GetTreeTextRange().StartOffset.Offset &&
                              SignaturePresenter.Full.GetPresentation(((IAnonymousMethod) declaration.DeclaredElement).CreateMethodSignature()) == signature);
    }

    public static int GetCountOfAnonymousMethodsInFields(ITypeElement containingType, string signature, SignaturePresenter presenter, bool isStatic) =>
      GetFieldLambdas(containingType, isStatic).Count(lambda => presenter.GetPresentation(lambda.CreateMethodSignature()) == signature);

    public static int GetCountOfPrecedingAnonymousMethodsInFields(ITypeElement containingType, IAnonymousMethod lambda, bool isStatic)
    {
      var signature = SignaturePresenter.Full.GetPresentation(lambda.CreateMethodSignature());
      return GetFieldLambdas(containingType, isStatic)
        .TakeWhile(fieldLambda => fieldLambda != lambda)
        .Count(fieldLambda => SignaturePresenter.Full.GetPresentation(fieldLambda.CreateMethodSignature()) == signature);
    }

    private static IEnumerable<IAnonymousMethod> GetFieldLambdas(ITypeElement containingType, bool isStatic) =>
      containingType.GetMembers().OfType<IField>()
        .Where(field => field.IsStatic == isStatic)
        .SelectMany(field => field.GetDeclarations())
        .OrderBy(declaration => declaration.GetTreeTextRange().StartOffset.Offset)
        .SelectMany(GetDirectLambdas)
        .Select(declaration => (IAnonymousMethod) declaration.DeclaredElement);

    /// <summary>
    /// The lambda declarations under the node that no other function declaration holds, in text order.
    /// </summary>
    private static IEnumerable<IDeclaration> GetDirectLambdas(ITreeNode node)
    {
      foreach (var child in node.Children())
      {
        if (child is IDeclaration declaration && declaration.DeclaredElement is IParametersOwner)
        {
          if (declaration.DeclaredElement is IAnonymousMethod)
            yield return declaration;
          continue;
        }

        foreach (var lambda in GetDirectLambdas(child))
          yield return lambda;
      }
    }
  }
}
