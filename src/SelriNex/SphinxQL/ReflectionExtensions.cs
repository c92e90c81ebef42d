/*
 * Pulls the member out of a lambda expression tree and reads a field's or property's value or type
 * through reflection. It unwraps one conversion step when a lambda body is wrapped in one.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
namespace SelriNex.SphinxQL
{
	internal static class ReflectionExtensions
	{
		internal static MemberInfo GetMemberInfo(this Expression expression)
		{
			LambdaExpression lambdaExpression = (LambdaExpression)expression;
			MemberExpression result;
			// A value-typed member returned as object is wrapped in a Convert node, so x =>
			// (object)x.Id yields Id once the unary is stripped; any other body shape fails the
			// cast.
			if (lambdaExpression.Body is UnaryExpression)
			{
				UnaryExpression unaryExpression = (UnaryExpression)lambdaExpression.Body;
				result = (MemberExpression)unaryExpression.Operand;
			}
			else
			{
				result = (MemberExpression)lambdaExpression.Body;
			}
			return result.Member;
		}

		internal static MemberExpression GetMemberExpression(this Expression expression)
		{
			// Tolerant variant: it strips one unary wrapper, recurses into a lambda body, and
			// returns null instead of throwing when no member access is found.
			UnaryExpression unaryExpression = expression as UnaryExpression;
			if (unaryExpression != null)
			{
				expression = unaryExpression.Operand;
			}
			LambdaExpression lambdaExpression = expression as LambdaExpression;
			if (lambdaExpression != null)
			{
				return lambdaExpression.Body.GetMemberExpression();
			}
			return expression as MemberExpression;
		}
		
		internal static object GetValue(this MemberInfo memberInfo, object target)
		{
			MemberTypes memberType = memberInfo.MemberType;
			object result;
			if (memberType != MemberTypes.Field)
			{
				if (memberType != MemberTypes.Property)
				{
					throw new InvalidOperationException();
				}
				result = ((PropertyInfo)memberInfo).GetValue(target, null);
			}
			else
			{
				result = ((FieldInfo)memberInfo).GetValue(target);
			}
			return result;
		}

		internal static Type GetMemberType(this MemberInfo memberInfo)
		{
			FieldInfo fieldInfo = memberInfo as FieldInfo;
			if (fieldInfo != null)
			{
				return fieldInfo.FieldType;
			}
			PropertyInfo propertyInfo = memberInfo as PropertyInfo;
			if (propertyInfo != null)
			{
				return propertyInfo.PropertyType;
			}
			// Methods, events and other member kinds give null.
			return null;
		}
	}
}
