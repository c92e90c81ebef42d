using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using SelriNex.FluentApi;
using SelriNex.NativeApi;
namespace SelriNex.SphinxQL
{
	internal sealed class FulltextFieldBuilder
	{
		internal FulltextFieldBuilder(int sphinxVersion, FulltextStore store)
		{
			this.sphinxVersion = sphinxVersion;
			this.store = store;
		}
		
		internal MappedMember BuildField(IList<MappedMember> list, MemberInfo memberInfo, Expression keyExpression)
		{
			MappedMember mappedMember = new MappedMember(memberInfo.GetMemberType());
			mappedMember.SetMember(memberInfo);
			mappedMember.SetExpression(keyExpression);
			mappedMember.SetName(ColumnListExtensions.GenerateAlias(list));
			return mappedMember;
		}

		internal MappedMember BuildConventionField(IList<MappedMember> list, PropertyMapping attributeRef, MemberInfo memberInfo)
		{
			Type type = memberInfo.GetMemberType();
			bool flag = true;
			bool isConvention = this.store.Conventions.GetConventionFilter()(type);
			bool flag2 = type == typeof(string) || ConventionTypeExtensions.IsNumericEnumerable(type) || type.IsEnum;
			if (flag2)
			{
				flag = (this.sphinxVersion <= 3135 || this.sphinxVersion >= 3341);
			}
			else
			{
				bool flag3 = isConvention;
				if (flag3)
				{
					flag = false;
				}
			}
			MappedMember mappedMember = new MappedMember(attributeRef.Type);
			mappedMember.SetMember(memberInfo);
			mappedMember.SetExpression(attributeRef);
			mappedMember.SetName(flag ? ColumnListExtensions.GenerateAlias(list) : string.Empty);
			mappedMember.SetComputed(isConvention);
			return mappedMember;
		}

		private readonly int sphinxVersion;
		private readonly FulltextStore store;
	}
}
