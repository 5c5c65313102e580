/*
 * Turns an enum value into the name in its Display attribute, so AdsType.Left_Ads becomes "Left
 * Home Page Ads".
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace DRAMELIA.Models
{
	public static class EnumExtensions
	{
		public static string DisplayName(this Enum value)
		{
			Type type = value.GetType();
			string name = Enum.GetName(type, value);
			// Throws when the value has no named member or no Display attribute.
			MemberInfo memInfo = type.GetMember(name)[0];
			var attributes = memInfo.GetCustomAttributes(typeof(DisplayAttribute), false);
			var outString = ((DisplayAttribute)attributes[0]).Name;

			if (((DisplayAttribute)attributes[0]).ResourceType != null)
			{
				outString = ((DisplayAttribute)attributes[0]).GetName();
			}

			return outString;
		}
	}
}
