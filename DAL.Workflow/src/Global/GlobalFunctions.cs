using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace SharedKernel.Global
{
    public static class GlobalFunctions
    {
        /// <summary>Writes a number in Arabic-Indic digits: 123 gives "١٢٣".</summary>
        public static string GetEnNumberConvertedToReg(long number)
        {
            return new string(number.ToString(CultureInfo.InvariantCulture)
                .Select(c => char.IsDigit(c) ? (char)('\u0660' + (c - '0')) : c).ToArray());
        }

        /// <summary>The [Description] text of the enum member with this value.</summary>
        public static string ReturnDescriptionByEnumValue(Type enumType, int value)
        {
            var name = Enum.GetName(enumType, value);
            return name == null ? null : enumType.GetField(name).GetCustomAttribute<DescriptionAttribute>()?.Description;
        }
    }
}
