using System;
using System.ComponentModel;
using System.Reflection;

namespace VelraVel.Common.Runtime.ExtensionMethods
{
    public static class EnumExtension
    {
        /// <summary>
        ///     Return the text of the value's [Description] attribute, or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            var attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();

            return attribute == null ? name : attribute.Description;
        }
    }
}
