// Stand-in for the maker's utility library (JetBrains.Reflection.ReflectionExtensions): member names taken
// from expressions.
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace JetBrains.Reflection
{
  public static class ReflectionExtensions
  {
    private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>The value of the instance field or property of that name, declared on the object's type or a
    /// base type; null where there is none.</summary>
    public static object GetFieldOrPropertyValue(this object target, string name)
    {
      for (var type = target.GetType(); type != null; type = type.BaseType)
      {
        var field = type.GetField(name, AnyInstance | BindingFlags.DeclaredOnly);
        if (field != null) return field.GetValue(target);
        var property = type.GetProperty(name, AnyInstance | BindingFlags.DeclaredOnly);
        if (property != null && property.GetIndexParameters().Length == 0) return property.GetValue(target, null);
      }
      return null;
    }

    /// <summary>Calls the instance method of that name that takes as many arguments, declared on the object's type
    /// or a base type.</summary>
    public static object InvokeDynamicMethod(this object target, string name, params object[] args)
    {
      for (var type = target.GetType(); type != null; type = type.BaseType)
        foreach (var method in type.GetMethods(AnyInstance | BindingFlags.DeclaredOnly))
          if (method.Name == name && method.GetParameters().Length == args.Length)
            return method.Invoke(target, args);
      throw new InvalidOperationException($"{target.GetType().FullName} has no method '{name}' with {args.Length} arguments");
    }

    /// <summary>Sets the instance field or property of that name; throws InvalidOperationException where there is none.</summary>
    public static void SetDynamicFieldOrProperty(this object target, string name, object value)
    {
      for (var type = target.GetType(); type != null; type = type.BaseType)
      {
        var field = type.GetField(name, AnyInstance | BindingFlags.DeclaredOnly);
        if (field != null)
        {
          field.SetValue(target, value);
          return;
        }
        var property = type.GetProperty(name, AnyInstance | BindingFlags.DeclaredOnly);
        if (property != null && property.CanWrite)
        {
          property.SetValue(target, value, null);
          return;
        }
      }
      throw new InvalidOperationException($"{target.GetType().FullName} has no field or property '{name}'");
    }

    /// <summary>The name of the instance field or property that the expression reads, as in <c>(T x) =&gt; x.Member</c>.</summary>
    public static string GetInstanceMemberName<TInstance, TResult>(Expression<Func<TInstance, TResult>> expression)
    {
      var body = expression.Body;
      while (body is UnaryExpression unary && body.NodeType == ExpressionType.Convert)
        body = unary.Operand;
      if (body is MemberExpression member && member.Expression is ParameterExpression)
        return member.Member.Name;
      throw new ArgumentException("Not an instance member access: " + expression, nameof(expression));
    }
  }
}
