using System;
using System.Linq.Expressions;

/// <summary>
/// Reflection helpers for debug output.
/// </summary>
public static class TypeUtils
{
    /// <summary>
    /// Name of the member an expression reads, e.g. GetMemberName((Foo a) =&gt; a.bar) gives "bar".
    /// </summary>
    public static string GetMemberName<T, R>(Expression<Func<T, R>> expression)
    {
        Expression body = expression.Body;
        if (body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert)
        {
            body = unary.Operand;
        }

        if (body is MemberExpression member)
        {
            return member.Member.Name;
        }

        if (body is MethodCallExpression call)
        {
            return call.Method.Name;
        }

        throw new ArgumentException("Expression does not read a member: " + expression, nameof(expression));
    }
}
