/*
 * Returns a GraphAttribute member's Description attribute text, or value.ToString() when the
 * member has none or no member matches.
 */
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using HiveServer.Client.Enums;

namespace HiveServer.Client
{
	public static class GraphAttributeExtensions
	{
		public static string GetDescription(this GraphAttribute value)
		{
			return typeof(GraphAttribute).GetMember(value.ToString()).FirstOrDefault()?
				.GetCustomAttribute<DescriptionAttribute>()?.Description
				?? value.ToString();
		}
	}
}
