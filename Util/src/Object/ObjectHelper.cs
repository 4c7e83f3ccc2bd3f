using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Util.Diagnostics;

namespace Util.Object
{
    /// <summary>
    /// Reflection helpers: copies public properties between objects by name, reads and writes a
    /// property by name or dotted path, and orders null objects for comparers.
    /// </summary>
    public static class ObjectHelper
    {
        private static readonly Timer assignViaReflectionTimer = new Timer(false);

        /// <summary>
        /// Accumulates the time spent in AssignViaReflection; callers Reset it and read Stop().
        /// </summary>
        public static Timer AssignViaReflectionTimer
        {
            get { return assignViaReflectionTimer; }
        }

        /// <summary>
        /// Copies every public readable property of sourceObject onto the public writable property
        /// of destObject that has the same name, except the names in excludeProperties. Values are
        /// assigned by reference and converted when the property types differ.
        /// </summary>
        public static void AssignViaReflection(this object destObject, object sourceObject, params string[] excludeProperties)
        {
            AssignViaReflection(destObject, sourceObject, destObject.GetType(), sourceObject.GetType(), excludeProperties);
        }

        /// <summary>
        /// As above, but only the properties that destType and sourceType declare or inherit are
        /// copied, e.g. the Person part of a CustomerPerson.
        /// </summary>
        public static void AssignViaReflection(object destObject, object sourceObject, System.Type destType, System.Type sourceType)
        {
            AssignViaReflection(destObject, sourceObject, destType, sourceType, null);
        }

        private static void AssignViaReflection(object destObject, object sourceObject, System.Type destType, System.Type sourceType, string[] excludeProperties)
        {
            assignViaReflectionTimer.Resume();
            try
            {
                foreach (PropertyInfo sourceProperty in sourceType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (sourceProperty.GetGetMethod() == null || sourceProperty.GetIndexParameters().Length > 0)
                        continue;
                    if (excludeProperties != null && excludeProperties.Contains(sourceProperty.Name))
                        continue;

                    PropertyInfo destProperty = GetProperty(destType, sourceProperty.Name);
                    if (destProperty == null || destProperty.GetSetMethod() == null || destProperty.GetIndexParameters().Length > 0)
                        continue;

                    object value = sourceProperty.GetValue(sourceObject, null);
                    object converted;
                    if (TryConvertValue(value, destProperty.PropertyType, out converted))
                        destProperty.SetValue(destObject, converted, null);
                }
            }
            finally
            {
                assignViaReflectionTimer.Stop();
            }
        }

        /// <summary>
        /// Sets every public read/write string property of obj that is null to string.Empty; one
        /// that already has a value (e.g. one computed from another property) is left alone.
        /// </summary>
        public static void SetStringPropertiesToEmpty(object obj)
        {
            foreach (PropertyInfo property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.PropertyType == typeof(string) && property.GetSetMethod() != null && property.GetGetMethod() != null
                    && property.GetIndexParameters().Length == 0 && property.GetValue(obj, null) == null)
                    property.SetValue(obj, string.Empty, null);
            }
        }

        /// <summary>
        /// Finds the public property that propertyName names on obj; a dotted name such as
        /// "Customer.CustomerNo" walks the path. targetObject is the object that holds the last
        /// property. False when a name is not found or an object on the way is null.
        /// </summary>
        public static bool GetPropertyInfo(this object obj, string propertyName, out PropertyInfo propertyInfo, out object targetObject)
        {
            propertyInfo = null;
            targetObject = obj;
            if (obj == null || string.IsNullOrEmpty(propertyName))
                return false;

            string[] names = propertyName.Split('.');
            for (int i = 0; i < names.Length; i++)
            {
                if (targetObject == null)
                    return false;
                propertyInfo = GetProperty(targetObject.GetType(), names[i]);
                if (propertyInfo == null)
                    return false;
                if (i < names.Length - 1)
                {
                    if (propertyInfo.GetGetMethod() == null)
                        return false;
                    targetObject = propertyInfo.GetValue(targetObject, null);
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the property that propertyName names (a dotted name walks the path). False when
        /// it is not found or cannot be read.
        /// </summary>
        public static bool GetValueViaReflection(this object obj, string propertyName, out object value)
        {
            value = null;
            PropertyInfo property;
            object target;
            if (!GetPropertyInfo(obj, propertyName, out property, out target) || property.GetGetMethod() == null)
                return false;
            value = property.GetValue(target, null);
            return true;
        }

        /// <summary>
        /// Writes value to the property that propertyName names (a dotted name walks the path),
        /// converted to the property's type, e.g. an Int16 column to an enum or a string to a
        /// Guid. False when the property is missing or read-only, or the value cannot be converted.
        /// </summary>
        public static bool SetValueViaReflection(this object obj, string propertyName, object value)
        {
            PropertyInfo property;
            object target;
            if (!GetPropertyInfo(obj, propertyName, out property, out target) || property.GetSetMethod() == null)
                return false;

            object converted;
            if (!TryConvertValue(value, property.PropertyType, out converted))
            {
                Trace.Write(string.Format("SetValueViaReflection: {0} kan inte omvandlas till {1}.", value, propertyName));
                return false;
            }
            property.SetValue(target, converted, null);
            return true;
        }

        /// <summary>
        /// For comparers: true when o1 or o2 is null, with result ordering null first (0 when both
        /// are null). False, with result 0, when neither is null and the caller must compare.
        /// </summary>
        public static bool IsAnyObjectNullComparer(object o1, object o2, out int result)
        {
            result = 0;
            if (o1 == null && o2 == null)
                return true;
            if (o1 == null)
            {
                result = -1;
                return true;
            }
            if (o2 == null)
            {
                result = 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A new list with the items typed as their base class (or object), e.g. for adding an
        /// item of another type before binding. Null gives null.
        /// </summary>
        public static List<TBase> ToListOfBaseClassObjects<TDerived, TBase>(IEnumerable<TDerived> list) where TDerived : TBase
        {
            if (list == null)
                return null;
            List<TBase> result = new List<TBase>();
            foreach (TDerived item in list)
                result.Add(item);
            return result;
        }

        /// <summary>
        /// The public instance property by name; a property hidden with "new" in a derived class
        /// gives the most derived one instead of an ambiguity.
        /// </summary>
        private static PropertyInfo GetProperty(System.Type type, string name)
        {
            PropertyInfo found = null;
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.Name != name || property.GetIndexParameters().Length > 0)
                    continue;
                if (found == null || found.DeclaringType.IsAssignableFrom(property.DeclaringType))
                    found = property;
            }
            return found;
        }

        private static bool TryConvertValue(object value, System.Type targetType, out object converted)
        {
            converted = value;
            if (value == null || targetType.IsInstanceOfType(value))
                return true;

            System.Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            try
            {
                if (type.IsEnum)
                    converted = value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, value);
                else if (type == typeof(Guid))
                    converted = value is byte[] ? new Guid((byte[])value) : new Guid(value.ToString());
                else if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                    converted = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                else if (type == typeof(string))
                    converted = value.ToString();
                else
                    return false;
                return true;
            }
            catch (Exception)
            {
                converted = null;
                return false;
            }
        }
    }
}
