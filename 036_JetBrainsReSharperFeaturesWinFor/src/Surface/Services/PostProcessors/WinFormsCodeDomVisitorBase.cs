using System;
using System.CodeDom;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.PostProcessors
{
  /// <summary>
  /// Holds no fields, so one instance can walk many trees; any state a walk builds up has to live
  /// in TContext or in a subclass. Every method is virtual, so an override that still wants the
  /// children walked has to call the base method.
  /// </summary>
  public class WinFormsCodeDomVisitorBase<TContext>
  {
    /// <summary>
    /// Shared hook that the specific Visit methods call with the current node before they walk its
    /// children, so an override sees parents before their children. The base does nothing here, and
    /// the walk does not depend on anything this method does.
    /// </summary>
    public virtual void VisitCodeObject(CodeObject codeObject, TContext context)
    {}

    public virtual void VisitCodeCompileUnit(CodeCompileUnit codeCompileUnit, TContext context)
    {
      // The unit itself goes to the hook first, so a context can treat this call as the start of a
      // walk.
      VisitCodeObject(codeCompileUnit, context);

      // Namespaces are visited in collection order; an empty collection just ends the walk after
      // the hook call.
      foreach (CodeNamespace codeNamespace in codeCompileUnit.Namespaces)
        VisitCodeNamespace(codeNamespace, context);
    }

    public virtual void VisitCodeNamespace(CodeNamespace ns, TContext context)
    {
      // Returns early on null so that callers never have to check; every other Visit method except
      // the compile-unit one follows the same pattern.
      if (ns == null)
        return;

      VisitCodeObject(ns, context);

      // Top-level types are walked inline here instead of through VisitCodeTypeDeclaration, so
      // only their base types and members are visited, and neither VisitCodeObject nor
      // VisitCodeTypeDeclaration is called for the type itself. An override of
      // VisitCodeTypeDeclaration therefore only sees nested types that VisitCodeTypeMember
      // reaches.
      foreach (CodeTypeDeclaration typeDeclaration in ns.Types)
      {
        // Base types (base class and interfaces) are walked before members, so a context sees a
        // type's inheritance list before anything inside it.
        foreach (CodeTypeReference typeReference in typeDeclaration.BaseTypes)
          VisitCodeTypeReference(typeReference, context);

        foreach (CodeTypeMember member in typeDeclaration.Members)
          VisitCodeTypeMember(member, context);
      }
    }

    /// <summary>
    /// Routes a type member to its specific Visit method by runtime type after giving it to the
    /// hook. A member whose type matches none of the cases gets only the hook call and no child
    /// walk.
    /// </summary>
    public virtual void VisitCodeTypeMember(CodeTypeMember nsTypeMember, TContext context)
    {
      if (nsTypeMember == null)
        return;

      VisitCodeObject(nsTypeMember, context);

      // C# tests these type patterns top to bottom and takes the first match, so a derived CodeDom
      // type must come before its base type, or the base-type case would swallow it.
      switch (nsTypeMember)
      {
        case CodeMemberEvent codeMemberEvent:
          VisitCodeMemberEvent(codeMemberEvent, context);
          break;

        // CodeEntryPointMethod, CodeConstructor and CodeTypeConstructor all derive from
        // CodeMemberMethod, which is why all three are tested before the CodeMemberMethod case.
        // For example, a static constructor reaches VisitCodeTypeConstructor and not
        // VisitCodeMemberMethod.
        case CodeEntryPointMethod codeEntryPointMethod:
          VisitCodeEntryPointMethod(codeEntryPointMethod, context);
          break;

        case CodeConstructor codeConstructor:
          VisitCodeConstructor(codeConstructor, context);
          break;

        case CodeMemberField codeMemberField:
          VisitCodeMemberField(codeMemberField, context);
          break;

        // Placed after CodeMemberField, which is unrelated, but still ahead of CodeMemberMethod,
        // its base class; moving it below the method case would change where static constructors
        // are sent.
        case CodeTypeConstructor codeTypeConstructor:
          VisitCodeTypeConstructor(codeTypeConstructor, context);
          break;

        case CodeMemberMethod codeMemberMethod:
          VisitCodeMemberMethod(codeMemberMethod, context);
          break;

        case CodeMemberProperty codeMemberProperty:
          VisitCodeMemberProperty(codeMemberProperty, context);
          break;

        case CodeSnippetTypeMember codeSnippetTypeMember:
          VisitCodeSnippetTypeMember(codeSnippetTypeMember, context);
          break;

        // CodeTypeDelegate derives from CodeTypeDeclaration, so it has to be tested first; a
        // delegate therefore walks its parameters and return type, not the members and base types
        // of a class.
        case CodeTypeDelegate codeTypeDelegate:
          VisitCodeTypeDelegate(codeTypeDelegate, context);
          break;

        // A nested type declared as a member arrives here and is walked by
        // VisitCodeTypeDeclaration, including its type parameters.
        case CodeTypeDeclaration codeTypeDeclaration:
          VisitCodeTypeDeclaration(codeTypeDeclaration, context);
          break;
      }
    }

    /// <summary>
    /// Routes an expression to its specific Visit method by runtime type after the hook call. Null
    /// returns at once, which lets callers pass optional expression slots such as an initializer or
    /// target object directly. A subclass not listed below gets only the hook call.
    /// </summary>
    public virtual void VisitCodeExpression(CodeExpression expression, TContext context)
    {
      if (expression == null)
        return;

      VisitCodeObject(expression, context);

      // Each case calls exactly one specific method and breaks, so an expression is sent to at
      // most one of them.
      switch (expression)
      {
        case CodeArgumentReferenceExpression codeArgumentReferenceExpression:
          VisitCodeArgumentReferenceExpression(codeArgumentReferenceExpression, context);
          break;

        case CodeArrayCreateExpression codeArrayCreateExpression:
          VisitCodeArrayCreateExpression(codeArrayCreateExpression, context);
          break;

        case CodeArrayIndexerExpression codeArrayIndexerExpression:
          VisitCodeArrayIndexerExpression(codeArrayIndexerExpression, context);
          break;

        case CodeBaseReferenceExpression codeBaseReferenceExpression:
          VisitCodeBaseReferenceExpression(codeBaseReferenceExpression, context);
          break;

        case CodeBinaryOperatorExpression codeBinaryOperatorExpression:
          VisitCodeBinaryOperatorExpression(codeBinaryOperatorExpression, context);
          break;

        case CodeCastExpression codeCastExpression:
          VisitCodeCastExpression(codeCastExpression, context);
          break;

        case CodeDefaultValueExpression codeDefaultValueExpression:
          VisitCodeDefaultValueExpression(codeDefaultValueExpression, context);
          break;

        case CodeDelegateCreateExpression codeDelegateCreateExpression:
          VisitCodeDelegateCreateExpression(codeDelegateCreateExpression, context);
          break;

        case CodeDelegateInvokeExpression codeDelegateInvokeExpression:
          VisitCodeDelegateInvokeExpression(codeDelegateInvokeExpression, context);
          break;

        case CodeDirectionExpression codeDirectionExpression:
          VisitCodeDirectionExpression(codeDirectionExpression, context);
          break;

        case CodeEventReferenceExpression codeEventReferenceExpression:
          VisitCodeEventReferenceExpression(codeEventReferenceExpression, context);
          break;

        case CodeFieldReferenceExpression codeFieldReferenceExpression:
          VisitCodeFieldReferenceExpression(codeFieldReferenceExpression, context);
          break;

        case CodeIndexerExpression codeIndexerExpression:
          VisitCodeIndexerExpression(codeIndexerExpression, context);
          break;

        case CodeMethodInvokeExpression codeMethodInvokeExpression:
          VisitCodeMethodInvokeExpression(codeMethodInvokeExpression, context);
          break;

        case CodeMethodReferenceExpression codeMethodReferenceExpression:
          VisitCodeMethodReferenceExpression(codeMethodReferenceExpression, context);
          break;

        case CodeObjectCreateExpression codeObjectCreateExpression:
          VisitCodeObjectCreateExpression(codeObjectCreateExpression, context);
          break;

        case CodeParameterDeclarationExpression codeParameterDeclarationExpression:
          VisitCodeParameterDeclarationExpression(codeParameterDeclarationExpression, context);
          break;

        case CodePrimitiveExpression codePrimitiveExpression:
          VisitCodePrimitiveExpression(codePrimitiveExpression, context);
          break;

        case CodePropertyReferenceExpression codePropertyReferenceExpression:
          VisitCodePropertyReferenceExpression(codePropertyReferenceExpression, context);
          break;

        case CodePropertySetValueReferenceExpression codePropertySetValueReferenceExpression:
          VisitCodePropertySetValueReferenceExpression(codePropertySetValueReferenceExpression, context);
          break;

        case CodeSnippetExpression codeSnippetExpression:
          VisitCodeSnippetExpression(codeSnippetExpression, context);
          break;

        case CodeThisReferenceExpression codeThisReferenceExpression:
          VisitCodeThisReferenceExpression(codeThisReferenceExpression, context);
          break;

        case CodeTypeOfExpression codeTypeOfExpression:
          VisitCodeTypeOfExpression(codeTypeOfExpression, context);
          break;

        case CodeTypeReferenceExpression codeTypeReferenceExpression:
          VisitCodeTypeReferenceExpression(codeTypeReferenceExpression, context);
          break;

        case CodeVariableReferenceExpression codeVariableReferenceExpression:
          VisitCodeVariableReferenceExpression(codeVariableReferenceExpression, context);
          break;
      }
    }

    /// <summary>
    /// Walks a type reached as a member: the hook, then base types, then members (each back through
    /// VisitCodeTypeMember, so nesting recurses to any depth), then generic type parameters.
    /// </summary>
    public virtual void VisitCodeTypeDeclaration(CodeTypeDeclaration codeTypeDeclaration, TContext context)
    {
      if (codeTypeDeclaration == null)
        return;

      VisitCodeObject(codeTypeDeclaration, context);

      foreach (CodeTypeReference typeReference in codeTypeDeclaration.BaseTypes)
        VisitCodeTypeReference(typeReference, context);

      foreach (CodeTypeMember member in codeTypeDeclaration.Members)
        VisitCodeTypeMember(member, context);

      // Type parameters come last, after every member has been walked.
      foreach (CodeTypeParameter typeParameter in codeTypeDeclaration.TypeParameters)
        VisitCodeTypeParameter(typeParameter, context);
    }

    /// <summary>
    /// Visits a generic parameter's constraint types, then the arguments of its custom attributes.
    /// </summary>
    public virtual void VisitCodeTypeParameter(CodeTypeParameter typeParameter, TContext context)
    {
      if (typeParameter == null)
        return;

      VisitCodeObject(typeParameter, context);

      foreach (CodeTypeReference typeReference in typeParameter.Constraints)
        VisitCodeTypeReference(typeReference, context);

      foreach (CodeAttributeDeclaration attributeDeclaration in typeParameter.CustomAttributes)
        VisitCodeAttributeDeclaration(attributeDeclaration, context);
    }

    /// <summary>
    /// No VisitCodeObject call here, so attributes themselves never reach the hook; only the
    /// expressions inside their arguments do, through VisitCodeAttributeArgument.
    /// </summary>
    public virtual void VisitCodeAttributeDeclaration(CodeAttributeDeclaration typeParameterCustomAttribute, TContext context)
    {
      if (typeParameterCustomAttribute == null)
        return;      
      
      foreach (CodeAttributeArgument attributeArgument in typeParameterCustomAttribute.Arguments)
        VisitCodeAttributeArgument(attributeArgument, context);
    }

    /// <summary>
    /// Also skips the hook and forwards only the argument's value expression; a null Value is
    /// absorbed by VisitCodeExpression's null check.
    /// </summary>
    public virtual void VisitCodeAttributeArgument(CodeAttributeArgument argument, TContext context)
    {
      if (argument == null)
        return;      

      VisitCodeExpression(argument.Value, context);
    }

    /// <summary>
    /// Recurses through generic arguments and then array element types. For example, a reference to
    /// List&lt;string[]&gt; visits List, then its argument string[], then string (that argument's
    /// element type), and stops when the ArrayElementType of string and then of List come back
    /// null.
    /// </summary>
    public virtual void VisitCodeTypeReference(CodeTypeReference baseType, TContext context)
    {
      if (baseType == null)
        return;

      VisitCodeObject(baseType, context);

      foreach (CodeTypeReference typeArgunent in baseType.TypeArguments)
        VisitCodeTypeReference(typeArgunent, context);

      // The null check at the top is what ends this recursion: a non-array reference has no
      // element type, so the call returns at once.
      VisitCodeTypeReference(baseType.ArrayElementType, context);
    }

    /// <summary>
    /// Visits the delegate's parameters in declaration order, then its return type.
    /// </summary>
    public virtual void VisitCodeTypeDelegate(CodeTypeDelegate codeTypeDelegate, TContext context)
    {
      if (codeTypeDelegate == null)
        return;

      VisitCodeObject(codeTypeDelegate, context);

      foreach (CodeParameterDeclarationExpression parameter in codeTypeDelegate.Parameters)
        VisitCodeParameterDeclarationExpression(parameter, context);

      VisitCodeTypeReference(codeTypeDelegate.ReturnType, context);
    }

    public virtual void VisitCodeSnippetTypeMember(CodeSnippetTypeMember codeSnippetTypeMember, TContext context)
    {
      if (codeSnippetTypeMember == null)
        return;

      VisitCodeObject(codeSnippetTypeMember, context);
    }

    /// <summary>
    /// Children go in this order: indexer parameters, the property type, the getter's statements,
    /// the implemented interface types, and then the private implementation type, which may be
    /// null.
    /// </summary>
    public virtual void VisitCodeMemberProperty(CodeMemberProperty codeMemberProperty, TContext context)
    {
      if (codeMemberProperty == null)
        return;

      VisitCodeObject(codeMemberProperty, context);

      foreach (CodeParameterDeclarationExpression parameter in codeMemberProperty.Parameters)
        VisitCodeParameterDeclarationExpression(parameter, context);

      VisitCodeTypeReference(codeMemberProperty.Type, context);

      foreach (CodeStatement statement in codeMemberProperty.GetStatements)
        VisitCodeStatement(statement, context);

      foreach (CodeTypeReference implementationType in codeMemberProperty.ImplementationTypes)
        VisitCodeTypeReference(implementationType, context);

      VisitCodeTypeReference(codeMemberProperty.PrivateImplementationType, context);
    }

    /// <summary>
    /// Routes a statement to its specific Visit method by runtime type after the hook call. Null
    /// returns early, which covers optional statement slots such as a loop's init or increment and
    /// a label with no statement.
    /// </summary>
    public virtual void VisitCodeStatement(CodeStatement statement, TContext context)
    {
      if (statement == null)
        return;

      VisitCodeObject(statement, context);

      // The statement types listed here do not inherit from one another, so the case order only
      // affects readability, not where a statement is sent.
      switch (statement)
      {
        case CodeAssignStatement codeAssignStatement:
          VisitCodeAssignStatement(codeAssignStatement, context);
          break;

        case CodeAttachEventStatement codeAttachEventStatement:
          VisitCodeAttachEventStatement(codeAttachEventStatement, context);
          break;

        case CodeCommentStatement codeCommentStatement:
          VisitCodeCommentStatement(codeCommentStatement, context);
          break;

        case CodeConditionStatement codeConditionStatement:
          VisitCodeConditionStatement(codeConditionStatement, context);
          break;

        case CodeExpressionStatement codeExpressionStatement:
          VisitCodeExpressionStatement(codeExpressionStatement, context);
          break;

        case CodeGotoStatement codeGotoStatement:
          VisitCodeGotoStatement(codeGotoStatement, context);
          break;

        case CodeIterationStatement codeIterationStatement:
          VisitCodeIterationStatement(codeIterationStatement, context);
          break;

        case CodeLabeledStatement codeLabeledStatement:
          VisitCodeLabeledStatement(codeLabeledStatement, context); 
          break;

        case CodeMethodReturnStatement codeMethodReturnStatement:
          VisitCodeMethodReturnStatement(codeMethodReturnStatement, context);
          break;

        case CodeRemoveEventStatement codeRemoveEventStatement:
          VisitCodeRemoveEventStatement(codeRemoveEventStatement, context);
          break;

        case CodeSnippetStatement codeSnippetStatement:
          VisitCodeSnippetStatement(codeSnippetStatement, context);
          break;

        case CodeThrowExceptionStatement codeThrowExceptionStatement:
          VisitCodeThrowExceptionStatement(codeThrowExceptionStatement, context);
          break;

        case CodeTryCatchFinallyStatement codeTryCatchFinallyStatement:
          VisitCodeTryCatchFinallyStatement(codeTryCatchFinallyStatement, context);
          break;

        case CodeVariableDeclarationStatement codeVariableDeclarationStatement:
          VisitCodeVariableDeclarationStatement(codeVariableDeclarationStatement, context);
          break;
      }
    }

    /// <summary>
    /// Visits the declared type and then the initializer; a declaration without an initializer has
    /// a null InitExpression, which VisitCodeExpression ignores.
    /// </summary>
    public virtual void VisitCodeVariableDeclarationStatement(CodeVariableDeclarationStatement codeVariableDeclarationStatement, TContext context)
    {
      if (codeVariableDeclarationStatement == null)
        return;

      VisitCodeObject(codeVariableDeclarationStatement, context);
      VisitCodeTypeReference(codeVariableDeclarationStatement.Type, context);
      VisitCodeExpression(codeVariableDeclarationStatement.InitExpression, context);      
    }

    /// <summary>
    /// Walk order is catch clauses, then finally statements, then try statements, which is not
    /// source order. A context that tracks position or nesting sees the try body last.
    /// </summary>
    public virtual void VisitCodeTryCatchFinallyStatement(CodeTryCatchFinallyStatement codeTryCatchFinallyStatement, TContext context)
    {
      if (codeTryCatchFinallyStatement == null)
        return;

      VisitCodeObject(codeTryCatchFinallyStatement, context);

      foreach (CodeCatchClause clause in codeTryCatchFinallyStatement.CatchClauses)
        VisitCodeCatchClause(clause, context);

      foreach (CodeStatement finallyStatement in codeTryCatchFinallyStatement.FinallyStatements)
        VisitCodeStatement(finallyStatement, context);

      foreach (CodeStatement tryStatement in codeTryCatchFinallyStatement.TryStatements)
        VisitCodeStatement(tryStatement, context);
    }

    /// <summary>
    /// The hook is not called for the clause itself. Its body statements are walked before the
    /// caught exception type.
    /// </summary>
    public virtual void VisitCodeCatchClause(CodeCatchClause catchClause, TContext context)
    {
      if (catchClause == null)
        return;

      foreach (CodeStatement statement in catchClause.Statements)
        VisitCodeStatement(statement, context);

      // A catch clause built without an exception type leaves CatchExceptionType null here, and
      // the null check in VisitCodeTypeReference absorbs that.
      VisitCodeTypeReference(catchClause.CatchExceptionType, context);
    }

    public virtual void VisitCodeThrowExceptionStatement(CodeThrowExceptionStatement codeThrowExceptionStatement, TContext context)
    {
      if (codeThrowExceptionStatement == null)
        return;

      VisitCodeObject(codeThrowExceptionStatement, context);
      // A rethrow has a null ToThrow, which VisitCodeExpression ignores.
      VisitCodeExpression(codeThrowExceptionStatement.ToThrow, context);
    }

    public virtual void VisitCodeSnippetStatement(CodeSnippetStatement codeSnippetStatement, TContext context)
    {
      if (codeSnippetStatement == null)
        return;

      VisitCodeObject(codeSnippetStatement, context);
    }

    public virtual void VisitCodeRemoveEventStatement(CodeRemoveEventStatement codeRemoveEventStatement, TContext context)
    {
      if (codeRemoveEventStatement == null)
        return;

      VisitCodeObject(codeRemoveEventStatement, context);
      // The event reference is passed straight to its specific method instead of through
      // VisitCodeExpression, so it skips the expression dispatcher; the listener expression comes
      // after it.
      VisitCodeEventReferenceExpression(codeRemoveEventStatement.Event, context);
      VisitCodeExpression(codeRemoveEventStatement.Listener, context);
    }

    public virtual void VisitCodeMethodReturnStatement(CodeMethodReturnStatement codeMethodReturnStatement, TContext context)
    {
      if (codeMethodReturnStatement == null)
        return;

      VisitCodeObject(codeMethodReturnStatement, context);
      // A bare return has a null Expression, and the null check in VisitCodeExpression handles it.
      VisitCodeExpression(codeMethodReturnStatement.Expression, context);
    }

    public virtual void VisitCodeLabeledStatement(CodeLabeledStatement codeLabeledStatement, TContext context)
    {
      if (codeLabeledStatement == null)
        return;

      VisitCodeObject(codeLabeledStatement, context);
      // A label on its own has a null Statement, which VisitCodeStatement's null check absorbs.
      VisitCodeStatement(codeLabeledStatement.Statement, context);
    }

    /// <summary>
    /// Walk order is loop body, increment, init and then the test expression, which differs from
    /// the order in which these parts run.
    /// </summary>
    public virtual void VisitCodeIterationStatement(CodeIterationStatement codeIterationStatement, TContext context)
    {
      if (codeIterationStatement == null)
        return;

      VisitCodeObject(codeIterationStatement, context);

      foreach (CodeStatement statement in codeIterationStatement.Statements)
        VisitCodeStatement(statement, context);

      VisitCodeStatement(codeIterationStatement.IncrementStatement, context);
      VisitCodeStatement(codeIterationStatement.InitStatement, context);
      VisitCodeExpression(codeIterationStatement.TestExpression, context);
    }

    /// <summary>
    /// The target label is only a string, so apart from the hook there is nothing to walk.
    /// </summary>
    public virtual void VisitCodeGotoStatement(CodeGotoStatement codeGotoStatement, TContext context)
    {
      if (codeGotoStatement == null)
        return;

      VisitCodeObject(codeGotoStatement, context);
    }

    public virtual void VisitCodeExpressionStatement(CodeExpressionStatement codeExpressionStatement, TContext context)
    {
      if (codeExpressionStatement == null)
        return;

      VisitCodeObject(codeExpressionStatement, context);
      VisitCodeExpression(codeExpressionStatement.Expression, context);
    }

    /// <summary>
    /// The condition is visited first, then the false branch, then the true branch.
    /// </summary>
    public virtual void VisitCodeConditionStatement(CodeConditionStatement codeConditionStatement, TContext context)
    {
      if (codeConditionStatement == null)
        return;

      VisitCodeObject(codeConditionStatement, context);
      VisitCodeExpression(codeConditionStatement.Condition, context);

      foreach (CodeStatement statement in codeConditionStatement.FalseStatements)
        VisitCodeStatement(statement, context);

      foreach (CodeStatement statement in codeConditionStatement.TrueStatements)
        VisitCodeStatement(statement, context);
    }

    public virtual void VisitCodeCommentStatement(CodeCommentStatement codeCommentStatement, TContext context)
    {
      if (codeCommentStatement == null)
        return;

      VisitCodeObject(codeCommentStatement, context);
    }

    /// <summary>
    /// Mirrors VisitCodeRemoveEventStatement: the event reference goes straight to
    /// VisitCodeEventReferenceExpression, then the listener expression is visited.
    /// </summary>
    public virtual void VisitCodeAttachEventStatement(CodeAttachEventStatement codeAttachEventStatement, TContext context)
    {
      if (codeAttachEventStatement == null)
        return;

      VisitCodeObject(codeAttachEventStatement, context);
      VisitCodeEventReferenceExpression(codeAttachEventStatement.Event, context);
      VisitCodeExpression(codeAttachEventStatement.Listener, context);
    }

    /// <summary>
    /// The assignment target (Left) is visited before the assigned value (Right).
    /// </summary>
    public virtual void VisitCodeAssignStatement(CodeAssignStatement codeAssignStatement, TContext context)
    {
      if (codeAssignStatement == null)
        return;

      VisitCodeObject(codeAssignStatement, context);
      VisitCodeExpression(codeAssignStatement.Left, context);
      VisitCodeExpression(codeAssignStatement.Right, context);
    }

    /// <summary>
    /// Children go in this order: parameters, implemented interface types, body statements, generic
    /// type parameters, private implementation type (null unless the method is an explicit
    /// implementation), then return-type attributes. Only plain methods reach this method;
    /// constructors, static constructors and entry points are sent elsewhere by
    /// VisitCodeTypeMember.
    /// </summary>
    public virtual void VisitCodeMemberMethod(CodeMemberMethod codeMemberMethod, TContext context)
    {
      if (codeMemberMethod == null)
        return;

      VisitCodeObject(codeMemberMethod, context);

      foreach (CodeParameterDeclarationExpression parameter in codeMemberMethod.Parameters)
        VisitCodeParameterDeclarationExpression(parameter, context);

      foreach (CodeTypeReference implementationType in codeMemberMethod.ImplementationTypes)
        VisitCodeTypeReference(implementationType, context);

      foreach (CodeStatement statement in codeMemberMethod.Statements)
        VisitCodeStatement(statement, context);

      foreach (CodeTypeParameter typeParameter in codeMemberMethod.TypeParameters)
        VisitCodeTypeParameter(typeParameter, context);

      // Passed without a check, because VisitCodeTypeReference returns at once on null.
      VisitCodeTypeReference(codeMemberMethod.PrivateImplementationType, context);

      foreach (CodeAttributeDeclaration attributeDeclaration in codeMemberMethod.ReturnTypeCustomAttributes)
        VisitCodeAttributeDeclaration(attributeDeclaration, context);
    }

    /// <summary>
    /// Only the hook is called; a static constructor's statements are not walked from here.
    /// </summary>
    public virtual void VisitCodeTypeConstructor(CodeTypeConstructor codeTypeConstructor, TContext context)
    {
      if (codeTypeConstructor == null)
        return;

      VisitCodeObject(codeTypeConstructor, context);
    }

    /// <summary>
    /// Visits the field type and then its initializer, which is null for a field declared without
    /// one.
    /// </summary>
    public virtual void VisitCodeMemberField(CodeMemberField codeMemberField, TContext context)
    {
      if (codeMemberField == null)
        return;

      VisitCodeObject(codeMemberField, context);
      VisitCodeTypeReference(codeMemberField.Type, context);
      VisitCodeExpression(codeMemberField.InitExpression, context);
    }

    public virtual void VisitCodeVariableReferenceExpression(CodeVariableReferenceExpression codeVariableReferenceExpression, TContext context)
    {
      if (codeVariableReferenceExpression == null)
        return;

      VisitCodeObject(codeVariableReferenceExpression, context);
    }

    /// <summary>
    /// Wraps a type reference used as an expression, such as the target of a static member access;
    /// only the inner type is walked.
    /// </summary>
    public virtual void VisitCodeTypeReferenceExpression(CodeTypeReferenceExpression codeTypeReferenceExpression, TContext context)
    {
      if (codeTypeReferenceExpression == null)
        return;

      VisitCodeObject(codeTypeReferenceExpression, context);
      VisitCodeTypeReference(codeTypeReferenceExpression.Type, context);
    }

    public virtual void VisitCodeTypeOfExpression(CodeTypeOfExpression codeTypeOfExpression, TContext context)
    {
      if (codeTypeOfExpression == null)
        return;

      VisitCodeObject(codeTypeOfExpression, context);
      VisitCodeTypeReference(codeTypeOfExpression.Type, context);
    }

    public virtual void VisitCodeThisReferenceExpression(CodeThisReferenceExpression codeThisReferenceExpression, TContext context)
    {
      if (codeThisReferenceExpression == null)
        return;

      VisitCodeObject(codeThisReferenceExpression, context);
    }

    public virtual void VisitCodeSnippetExpression(CodeSnippetExpression codeSnippetExpression, TContext context)
    {
      if (codeSnippetExpression == null)
        return;

      VisitCodeObject(codeSnippetExpression, context);
    }

    public virtual void VisitCodePropertySetValueReferenceExpression(CodePropertySetValueReferenceExpression codePropertySetValueReferenceExpression, TContext context)
    {
      if (codePropertySetValueReferenceExpression == null)
        return;

      VisitCodeObject(codePropertySetValueReferenceExpression, context);
    }

    /// <summary>
    /// Walks the object that owns the property; for an unqualified property access the target can
    /// be null and is skipped.
    /// </summary>
    public virtual void VisitCodePropertyReferenceExpression(CodePropertyReferenceExpression codePropertyReferenceExpression, TContext context)
    {
      if (codePropertyReferenceExpression == null)
        return;

      VisitCodeObject(codePropertyReferenceExpression, context);
      VisitCodeExpression(codePropertyReferenceExpression.TargetObject, context);
    }

    public virtual void VisitCodePrimitiveExpression(CodePrimitiveExpression codePrimitiveExpression, TContext context)
    {
      if (codePrimitiveExpression == null)
        return;

      VisitCodeObject(codePrimitiveExpression, context);
    }

    /// <summary>
    /// Visits the parameter type and then the arguments of its custom attributes; the parameter
    /// name and direction are plain values with nothing to walk.
    /// </summary>
    public virtual void VisitCodeParameterDeclarationExpression(CodeParameterDeclarationExpression codeParameterDeclarationExpression, TContext context)
    {
      if (codeParameterDeclarationExpression == null)
        return;

      VisitCodeObject(codeParameterDeclarationExpression, context);
      VisitCodeTypeReference(codeParameterDeclarationExpression.Type, context);

      foreach(CodeAttributeDeclaration attributeDeclaration in codeParameterDeclarationExpression.CustomAttributes)
        VisitCodeAttributeDeclaration(attributeDeclaration, context);
    }

    /// <summary>
    /// Constructor arguments are visited before the created type.
    /// </summary>
    public virtual void VisitCodeObjectCreateExpression(CodeObjectCreateExpression codeObjectCreateExpression, TContext context)
    {
      if (codeObjectCreateExpression == null)
        return;

      VisitCodeObject(codeObjectCreateExpression, context);
      
      foreach(CodeExpression expression in codeObjectCreateExpression.Parameters)
        VisitCodeExpression(expression, context);

      VisitCodeTypeReference(codeObjectCreateExpression.CreateType, context);
    }

    /// <summary>
    /// Visits the target object and then any explicit generic type arguments; the method name is a
    /// string and is not passed to any Visit method.
    /// </summary>
    public virtual void VisitCodeMethodReferenceExpression(CodeMethodReferenceExpression codeMethodReferenceExpression, TContext context)
    {
      if (codeMethodReferenceExpression == null)
        return;

      VisitCodeObject(codeMethodReferenceExpression, context);
      VisitCodeExpression(codeMethodReferenceExpression.TargetObject, context);

      foreach (CodeTypeReference typeArgument in codeMethodReferenceExpression.TypeArguments)
        VisitCodeTypeReference(typeArgument, context);
    }

    /// <summary>
    /// The method reference goes straight to VisitCodeMethodReferenceExpression rather than through
    /// the expression dispatcher, so its target and type arguments are walked before the call
    /// arguments.
    /// </summary>
    public virtual void VisitCodeMethodInvokeExpression(CodeMethodInvokeExpression codeMethodInvokeExpression, TContext context)
    {
      if (codeMethodInvokeExpression == null)
        return;

      VisitCodeObject(codeMethodInvokeExpression, context);
      VisitCodeMethodReferenceExpression(codeMethodInvokeExpression.Method, context);

      foreach (CodeExpression parameter in codeMethodInvokeExpression.Parameters)
        VisitCodeExpression(parameter, context);
    }

    /// <summary>
    /// Index expressions are visited before the indexed object, the reverse of source order;
    /// VisitCodeArrayIndexerExpression uses the same order.
    /// </summary>
    public virtual void VisitCodeIndexerExpression(CodeIndexerExpression codeIndexerExpression, TContext context)
    {
      if (codeIndexerExpression == null)
        return;

      VisitCodeObject(codeIndexerExpression, context);

      foreach (CodeExpression indice in codeIndexerExpression.Indices)
        VisitCodeExpression(indice, context);

      VisitCodeExpression(codeIndexerExpression.TargetObject, context);
    }

    /// <summary>
    /// Only the target object is walked; the field name is a string. A static or unqualified access
    /// may leave the target null, which the null check absorbs.
    /// </summary>
    public virtual void VisitCodeFieldReferenceExpression(CodeFieldReferenceExpression codeFieldReferenceExpression, TContext context)
    {
      if (codeFieldReferenceExpression == null)
        return;

      VisitCodeObject(codeFieldReferenceExpression, context);
      VisitCodeExpression(codeFieldReferenceExpression.TargetObject, context);
    }

    public virtual void VisitCodeEventReferenceExpression(CodeEventReferenceExpression codeEventReferenceExpression, TContext context)
    {
      if (codeEventReferenceExpression == null)
        return;

      VisitCodeObject(codeEventReferenceExpression, context);
      VisitCodeExpression(codeEventReferenceExpression.TargetObject, context);
    }

    /// <summary>
    /// Unwraps the ref or out wrapper and walks the wrapped expression; the direction itself is an
    /// enum value and not visited.
    /// </summary>
    public virtual void VisitCodeDirectionExpression(CodeDirectionExpression codeDirectionExpression, TContext context)
    {
      if (codeDirectionExpression == null)
        return;

      VisitCodeObject(codeDirectionExpression, context);
      VisitCodeExpression(codeDirectionExpression.Expression, context);
    }

    /// <summary>
    /// The arguments are visited before the delegate expression being invoked.
    /// </summary>
    public virtual void VisitCodeDelegateInvokeExpression(CodeDelegateInvokeExpression codeDelegateInvokeExpression, TContext context)
    {
      if (codeDelegateInvokeExpression == null)
        return;

      VisitCodeObject(codeDelegateInvokeExpression, context);

      foreach (CodeExpression parameter in codeDelegateInvokeExpression.Parameters)
        VisitCodeExpression(parameter, context);

      VisitCodeExpression(codeDelegateInvokeExpression.TargetObject, context);
    }

    /// <summary>
    /// Visits the delegate type and then the target object; the method name is a string and is not
    /// walked.
    /// </summary>
    public virtual void VisitCodeDelegateCreateExpression(CodeDelegateCreateExpression codeDelegateCreateExpression, TContext context)
    {
      if (codeDelegateCreateExpression == null)
        return;

      VisitCodeObject(codeDelegateCreateExpression, context);
      VisitCodeTypeReference(codeDelegateCreateExpression.DelegateType, context);
      VisitCodeExpression(codeDelegateCreateExpression.TargetObject, context);
    }

    public virtual void VisitCodeDefaultValueExpression(CodeDefaultValueExpression codeDefaultValueExpression, TContext context)
    {
      if (codeDefaultValueExpression == null)
        return;

      VisitCodeObject(codeDefaultValueExpression, context);
      VisitCodeTypeReference(codeDefaultValueExpression.Type, context);
    }

    /// <summary>
    /// The operand is visited before the type it is cast to.
    /// </summary>
    public virtual void VisitCodeCastExpression(CodeCastExpression codeCastExpression, TContext context)
    {
      if (codeCastExpression == null)
        return;

      VisitCodeObject(codeCastExpression, context);
      VisitCodeExpression(codeCastExpression.Expression, context);
      VisitCodeTypeReference(codeCastExpression.TargetType, context);
    }

    /// <summary>
    /// Left operand, then right; the operator is an enum value and not visited.
    /// </summary>
    public virtual void VisitCodeBinaryOperatorExpression(CodeBinaryOperatorExpression codeBinaryOperatorExpression, TContext context)
    {
      if (codeBinaryOperatorExpression == null)
        return;

      VisitCodeObject(codeBinaryOperatorExpression, context);
      VisitCodeExpression(codeBinaryOperatorExpression.Left, context);
      VisitCodeExpression(codeBinaryOperatorExpression.Right, context);
    }

    public virtual void VisitCodeBaseReferenceExpression(CodeBaseReferenceExpression codeBaseReferenceExpression, TContext context)
    {
      if (codeBaseReferenceExpression == null)
        return;

      VisitCodeObject(codeBaseReferenceExpression, context);
    }

    public virtual void VisitCodeArrayIndexerExpression(CodeArrayIndexerExpression codeArrayIndexerExpression, TContext context)
    {
      if (codeArrayIndexerExpression == null)
        return;

      VisitCodeObject(codeArrayIndexerExpression, context);

      foreach (CodeExpression indice in codeArrayIndexerExpression.Indices)
        VisitCodeExpression(indice, context);

      VisitCodeExpression(codeArrayIndexerExpression.TargetObject, context);
    }

    /// <summary>
    /// Initializer elements are visited first, then the element type, then the size expression. The
    /// size is null when the array is created from an initializer list or a fixed size, which
    /// VisitCodeExpression ignores.
    /// </summary>
    public virtual void VisitCodeArrayCreateExpression(CodeArrayCreateExpression codeArrayCreateExpression, TContext context)
    {
      if (codeArrayCreateExpression == null)
        return;

      VisitCodeObject(codeArrayCreateExpression, context);

      foreach (CodeExpression initializer in codeArrayCreateExpression.Initializers)
        VisitCodeExpression(initializer, context);

      VisitCodeTypeReference(codeArrayCreateExpression.CreateType, context);
      VisitCodeExpression(codeArrayCreateExpression.SizeExpression, context);
    }

    public virtual void VisitCodeArgumentReferenceExpression(CodeArgumentReferenceExpression codeArgumentReferenceExpression, TContext context)
    {
      if (codeArgumentReferenceExpression == null)
        return;

      VisitCodeObject(codeArgumentReferenceExpression, context);
    }

    /// <summary>
    /// Only BaseConstructorArgs and ChainedConstructorArgs are walked, base arguments first; either
    /// list may be empty, in which case its loop does nothing.
    /// </summary>
    public virtual void VisitCodeConstructor(CodeConstructor codeConstructor, TContext context)
    {
      if (codeConstructor == null)
        return;

      VisitCodeObject(codeConstructor, context);
      
      foreach(CodeExpression expression in codeConstructor.BaseConstructorArgs)
        VisitCodeExpression(expression, context);
      
      foreach(CodeExpression expression in codeConstructor.ChainedConstructorArgs)
        VisitCodeExpression(expression, context);
    }

    /// <summary>
    /// Only the hook is called for an entry point; none of its children are walked from here.
    /// </summary>
    public virtual void VisitCodeEntryPointMethod(CodeEntryPointMethod codeEntryPointMethod, TContext context)
    {
      if (codeEntryPointMethod == null)
        return;

      VisitCodeObject(codeEntryPointMethod, context);
    }

    /// <summary>
    /// Visits the event's delegate type, then the interfaces it implements, then its private
    /// implementation type, which may be null.
    /// </summary>
    public virtual void VisitCodeMemberEvent(CodeMemberEvent codeMemberEvent, TContext context)
    {
      if (codeMemberEvent == null)
        return;

      VisitCodeObject(codeMemberEvent, context);
      VisitCodeTypeReference(codeMemberEvent.Type, context);

      foreach (CodeTypeReference implementationType in codeMemberEvent.ImplementationTypes)
        VisitCodeTypeReference(implementationType, context);

      VisitCodeTypeReference(codeMemberEvent.PrivateImplementationType, context);
    }
  }
}
