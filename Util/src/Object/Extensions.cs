using System;
using System.Linq.Expressions;

namespace Util.Object
{
    /// <summary>
    /// Gives the name of a property from a lambda, so a rename in code also renames the text, e.g.
    /// this.NameOf(() => Text) gives "Text".
    /// </summary>
    public static class Extensions
    {
        public static string NameOf<T>(this object obj, Expression<Func<T>> propertyExpression)
        {
            return NameOf(propertyExpression);
        }

        public static string NameOf<T>(Expression<Func<T>> propertyExpression)
        {
            Expression body = propertyExpression.Body;
            // A value type read as object arrives wrapped in a conversion.
            if (body is UnaryExpression)
                body = ((UnaryExpression)body).Operand;

            MemberExpression member = body as MemberExpression;
            if (member == null)
                throw new ArgumentException("Uttrycket måste vara en egenskap, t.ex. () => Text.", "propertyExpression");
            return member.Member.Name;
        }

        /// <summary>
        /// True for a null reference; as an extension it can be called on null.
        /// </summary>
        public static bool IsNull(this object obj)
        {
            return obj == null;
        }
    }
}
