// Stand-in for Battlehub's Strong: the PropertyInfo (or FieldInfo) named by a member expression.
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Battlehub.Utils
{
    public static class Strong
    {
        public static MemberInfo PropertyInfo<T, TResult>(Expression<Func<T, TResult>> expression, string customName = null)
        {
            Expression body = expression.Body;
            if (body is UnaryExpression u) body = u.Operand;
            return ((MemberExpression)body).Member;
        }
    }
}
