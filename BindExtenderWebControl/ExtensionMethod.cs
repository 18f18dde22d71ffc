/*
 * Converts a value to a target property type for AssemblyUtility.SetProperty. It handles null
 * values, enums, generic (Nullable) types and strings for Guid, DateTime and Version, then falls
 * back to Convert.ChangeType for IConvertible values and returns other values unchanged.
 */
namespace BindExtenderWebControl
{
    using System;
    using System.ComponentModel;
    
    /// <summary>
    /// 扩展方法类
    /// </summary>
    public static class ExtensionMethod
    {
        /// <summary>
        /// 将对象转换为指定的类型
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="type">待转换的类型</param>
        public static object ChangeType(this object value, Type type)
        {
            // For Nullable<T>, the created default boxes to null. For other generic types, such as
            // List<T>, it is a new empty instance.
            if (value == null && type.IsGenericType) return Activator.CreateInstance(type);
            if (value == null) return null;
            if (type == value.GetType()) return value;

            if (type.IsEnum)
            {
                // Strings are parsed by enum name, and numbers are mapped by value through
                // Enum.ToObject.
                if (value is string)
                    return Enum.Parse(type, value as string);
                else
                    return Enum.ToObject(type, value);
            }

            // Non-interface generic types are treated as Nullable<T>: an empty string becomes
            // null, and anything else converts to the underlying type, so "5" to int? gives 5.
            if (!type.IsInterface && type.IsGenericType)
            {
                if (value == null) return null;
                if (value is string && string.IsNullOrEmpty(value as string)) return null;
                NullableConverter nullableConverter = new NullableConverter(type);
                type = nullableConverter.UnderlyingType;
                return ChangeType(value, type);
            }

            try
            {
                if (value is string && type == typeof(Guid))
                {
                    if (string.IsNullOrEmpty(value as string))
                        return Guid.Empty;

                    return new Guid(value as string);
                }

                if (value is string && type == typeof(DateTime))
                {
                    // An empty string becomes null. Other text is parsed under the current culture
                    // and throws if it can't be parsed.
                    if (string.IsNullOrEmpty(value as string)) return null;
                    DateTime time;
                    if (DateTime.TryParse(value as string, out time))
                    {
                        return time;
                    }
                    else
                        throw new Exception("Can not convert " + value.ToString() + " to datetime format!");
                }

                if (value is string && type == typeof(Version))
                    return new Version(value as string);

                // Non-convertible values are returned as they are, leaving PropertyInfo.SetValue
                // to accept or reject them.
                if (!(value is IConvertible))
                    return value;
            
                return Convert.ChangeType(value, type);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
