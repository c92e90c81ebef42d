/*
 * Creates mapped members for a field list, deciding for each member whether it gets a generated
 * alias from the list, and for convention fields whether it is marked computed.
 */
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
			// Direct fields always get a generated alias; the member is returned, not added to the
			// list.
			mappedMember.SetName(ColumnListExtensions.GenerateAlias(list));
			return mappedMember;
		}

		internal MappedMember BuildConventionField(IList<MappedMember> list, PropertyMapping attributeRef, MemberInfo memberInfo)
		{
			Type type = memberInfo.GetMemberType();
			bool aliased = true;
			bool isConvention = this.store.Conventions.GetConventionFilter()(type);
			// Strings, numeric sequences and enums get an alias only on versions up to 3135 or
			// from 3341 onward, so version 3200, for example, leaves the name empty.
			if (type == typeof(string) || ConventionTypeExtensions.IsNumericEnumerable(type) || type.IsEnum)
			{
				aliased = (this.sphinxVersion <= 3135 || this.sphinxVersion >= 3341);
			}
			else
			{
				if (isConvention)
				{
					aliased = false;
				}
			}
			MappedMember mappedMember = new MappedMember(attributeRef.Type);
			mappedMember.SetMember(memberInfo);
			mappedMember.SetExpression(attributeRef);
			mappedMember.SetName(aliased ? ColumnListExtensions.GenerateAlias(list) : string.Empty);
			// Computed follows the convention filter even for the types above, whose alias choice
			// ignores it.
			mappedMember.SetComputed(isConvention);
			return mappedMember;
		}

		private readonly int sphinxVersion;
		private readonly FulltextStore store;
	}
}
