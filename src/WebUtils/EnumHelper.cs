using System;
using System.Globalization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace WebUtils
{
    /// <summary>
    /// Enum to place into combo box with selection strings
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// transform an enum (T) to IList
        /// list.item1 is enum.value (value will stay int in list)
        /// list.item2 Description attributes of an enum.value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static IList<KeyValuePair<T, string>> EnumToList<T>()
        {
            Type enumType = typeof(T);
            // typeof never returns null, so this check cannot fail.
            if (enumType == null)
                throw new ArgumentNullException("enumType");
            if (!enumType.IsEnum)
                throw new ApplicationException("Type given must be an Enum");
            Array enumValArray = Enum.GetValues(enumType);
            // The list capacity is set to the number of enum values, so it never grows while
            // filling.
            List<KeyValuePair<T, string>> enumValList = new List<KeyValuePair<T, string>>(enumValArray.GetLength(0));
            foreach (Enum val in enumValArray)
                enumValList.Add(new KeyValuePair<T, string>((T)Convert.ChangeType(val, typeof(T), CultureInfo.InvariantCulture),GetDescription(val)));
            return enumValList;
        }
        /// <summary>
        /// get description attribite of an enum.value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetDescription(Enum value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            // For a value that matches no single named member, such as a combined flag, ToString
            // does not give a field name. In that case GetField returns null and the text of
            // ToString is the description.
            string desc = value.ToString();
            FieldInfo fi = value.GetType().GetField(desc);
            DescriptionAttribute attribute = fi == null ? null : Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute)) as DescriptionAttribute;
            if (attribute != null)
                desc = attribute.Description;
            return desc;
        }
    }
}
