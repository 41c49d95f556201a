using System;
using System.Linq.Expressions;

namespace XLib.Protocol
{
    /// <summary>
    /// Names a property without a string literal: PropertyName.Of(() => model.Title) gives "Title".
    /// </summary>
    public static class PropertyName
    {
        public static string Of<T>(Expression<Func<T>> property)
        {
            Expression body = property.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;
            return ((MemberExpression)body).Member.Name;
        }
    }
}
