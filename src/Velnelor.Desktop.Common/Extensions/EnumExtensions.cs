/*
 * Converts strings to enum values by name and enum values to the text of their Description
 * attribute, falling back to the member name.
 */
using System.ComponentModel;

namespace Velnelor.Desktop.Common.Extensions
{
    public static class EnumExtensions
    {
        public static T ParseEnum<T>(this string enumValue)
        {
            // Enum.Parse is case-sensitive, throws on an unknown name, and also accepts numeric
            // text.
            return (T)Enum.Parse(typeof(T), enumValue);
        }

        public static string ToDescription<TEnum>(this TEnum source)
            where TEnum : struct
        {
            var info = source.GetType().GetField(source.ToString());
            var attributes = (DescriptionAttribute[])info.GetCustomAttributes(typeof(DescriptionAttribute), false);
            // The first Description attribute wins; without one the member name is returned.
            return attributes.Length > 0 ? attributes[0].Description : source.ToString();
        }
    }
}
