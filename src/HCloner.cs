/*
 * Deep-copies an object graph by reflection. DeepCopy rejects a null root and hands off to
 * Process, which returns value types and strings as they are and copies arrays element by element.
 * For classes, Process creates a new instance and recursively copies every instance field declared
 * on the type and on each of its base types.
 */
using System;
using System.Reflection;

public class HCloner
{
    public static T DeepCopy<T>(T obj)
    {
        if ((object)obj == null) throw new ArgumentNullException("Object cannot be null");
        return (T)Process(obj);
    }

    static object Process(object obj)
    {
        if (obj == null)
            return null;
        Type type = obj.GetType();

        // Structs are returned as they are, so reference fields inside a struct are shared with
        // the source rather than copied.
        if (type.IsValueType || type == typeof(string))
        {
            return obj;
        }

        else if (type.IsArray)
        {
            Type elementType = type.GetElementType();
            var array = obj as Array;
            Array copied = Array.CreateInstance(elementType, array.Length);
            for (int i = 0; i < array.Length; i++)
            {
                copied.SetValue(Process(array.GetValue(i)), i);
            }
            return Convert.ChangeType(copied, obj.GetType());
        }
        else if (type.IsClass)
        {

            // Activator.CreateInstance needs a public parameterless constructor and throws without
            // one.
            object toret = Activator.CreateInstance(obj.GetType());
            // DeclaredOnly with a walk up the base chain reaches private base-class fields too,
            // each exactly once.
            for (Type t = type; t != null; t = t.BaseType)
            {
            FieldInfo[] fields = t.GetFields(BindingFlags.Public |
                        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            foreach (FieldInfo field in fields)
            {
                object fieldValue = field.GetValue(obj);
                // Null field values are skipped, so the copy keeps whatever value the new
                // instance's constructor gave that field.
                if (fieldValue == null)
                    continue;
                field.SetValue(toret, Process(fieldValue));
            }
            }
            return toret;
        }
        else
            throw new ArgumentException("Unknown type");
    }
}
