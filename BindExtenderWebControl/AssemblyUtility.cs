namespace BindExtenderWebControl
{
    using System;
    using System.Reflection;

    public static class AssemblyUtility
    {
        /// <summary>
        /// Lookups ignore case and include static and non-public members, so a name can match a
        /// member the page markup could not reach.
        /// </summary>
        private static readonly BindingFlags MemberAccess = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// create type object
        /// </summary>
        public static object CreateType( string typeName, object[] parameters )
        {
            object obj = null;

            try
            {
                // Type.GetType needs an assembly-qualified name for types outside the calling
                // assembly and mscorlib; otherwise it returns null and the type is reported below.
                Type type = Type.GetType( typeName );
                if ( type != null )
                    obj = Activator.CreateInstance( type, parameters );
            }
            catch ( Exception ex )
            {
                if ( parameters == null || parameters.Length == 0 )
                {
                    // The message embeds the inner exception from a constructor failure, which is
                    // null for other errors such as no matching constructor.
                    throw new Exception( string.Format( "{0} No arguments you passed to the constructor method.", ex.InnerException ) );
                }
                throw new Exception( string.Format( "{0} There are {1} arguments you passed to the constructor method.", ex.InnerException, parameters.Length ) );
            }

            if ( obj == null )
            {
                throw new Exception( string.Format( "您指定的类型 {0} 在该程序集中不存在或类型不正确，该实例创建失败。", typeName ) );
            }

            return obj;
        }

        /// <summary>
        /// Gets the object's property value.
        /// </summary>
        /// <param name="obj">自定义对象</param>
        /// <param name="propertyName">属性名称.</param>
        /// <returns>属性值.</returns>
        public static object GetProperty( object obj, string propertyName )
        {
            PropertyInfo pi = obj.GetType().GetProperty( propertyName, MemberAccess );
            if ( pi != null )
            {
                // Indexed properties are not supported; no index arguments are passed.
                return pi.GetValue( obj, null );
            }
            else
            {
                throw new Exception( string.Format( "类型为 [{0}] 的对象不存在名为 [{1}] 的属性。", obj.GetType().FullName, propertyName ) );
            }
        }

        /// <summary>
        /// Sets the object's property value.
        /// </summary>
        /// <param name="obj">自定义对象</param>
        /// <param name="propertyName">属性名称</param>
        /// <param name="value">属性值</param>
        public static void SetProperty( object obj, string propertyName, object value )
        {
            PropertyInfo pi = obj.GetType().GetProperty( propertyName, MemberAccess );
            if ( pi != null )
            {
                // The value is converted to the property's type first, so a string "true" can set
                // a bool and a number can set an enum.
                pi.SetValue( obj, value.ChangeType( pi.PropertyType ), null );
            }
            else
            {
                throw new Exception( string.Format( "类型为 [{0}] 的对象不存在名为 [{1}] 的属性。", obj.GetType().FullName, propertyName ) );
            }
        }
    }
}
