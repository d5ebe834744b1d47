using System;
using System.Reflection;

/// <summary>What the tests do in the host's place.</summary>
static class Host
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    public static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, Any).GetValue(target);
    }

    /// <summary>Calls a protected or private method, as the control's own events would.</summary>
    public static object Call(object target, string name, params object[] args)
    {
        for (System.Type type = target.GetType(); type != null; type = type.BaseType)
        {
            MethodInfo method = type.GetMethod(name, Any | BindingFlags.DeclaredOnly);
            if (method != null)
                return method.Invoke(target, args);
        }
        throw new MissingMethodException(name);
    }
}
