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
			bool flag = lambdaExpression.Body is UnaryExpression;
			MemberExpression result;
			if (flag)
			{
				UnaryExpression unaryExpression = (UnaryExpression)lambdaExpression.Body;
				MemberExpression memberExpression = (MemberExpression)unaryExpression.Operand;
				result = memberExpression;
			}
			else
			{
				result = (MemberExpression)lambdaExpression.Body;
			}
			return result.Member;
		}

		internal static MemberExpression GetMemberExpression(this Expression expression)
		{
			UnaryExpression unaryExpression = expression as UnaryExpression;
			bool flag = unaryExpression != null;
			if (flag)
			{
				expression = unaryExpression.Operand;
			}
			LambdaExpression lambdaExpression = expression as LambdaExpression;
			bool flag2 = lambdaExpression != null;
			if (flag2)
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
			bool flag = fieldInfo != null;
			Type fieldType;
			if (flag)
			{
				fieldType = fieldInfo.FieldType;
				return fieldType;
			}
			PropertyInfo propertyInfo = memberInfo as PropertyInfo;
			bool flag2 = propertyInfo != null;
			if (flag2)
			{
				fieldType = propertyInfo.PropertyType;
				return fieldType;
			}
			fieldType = null;
			return fieldType;
		}
	}
}
