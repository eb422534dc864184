/*
 * Finds types by simple name across the loaded assemblies and reads, writes or invokes members by
 * name through reflection. Every exception is swallowed, so callers get null, zero or false
 * instead of a throw. Type lookups are cached per name, misses included, so only the first call
 * for a name pays for the full assembly scan. Get, Set and Call act on the runtime type of the
 * object passed in. Int, Num, Str and Bool turn their untyped results into plain values, with
 * defaults when nothing was found.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// 反射封装: 按名字找类型、读写字段/属性、调方法
internal static class ReflectionHelper
{
    /// <summary>
    /// Covers instance and static, public and non-public members, so private fields are reachable
    /// too; static hits are used with a null target.
    /// </summary>
    private const BindingFlags BF =
        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;

    private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

    public static Type FindType(string simpleName)
    {
        if (string.IsNullOrEmpty(simpleName)) return null;
        // A cached null means an earlier scan found nothing, and it is returned without
        // rescanning, so a type from an assembly loaded later stays unseen under that name.
        Type c; if (_types.TryGetValue(simpleName, out c)) return c;
        Type found = null;
        try
        {
            Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in asms)
            {
                Type[] ts;
                try { ts = a.GetTypes(); } catch { continue; }  // 取不到类型的程序集直接跳过
                // The first match in assembly enumeration order wins, so two types sharing a
                // simple name in different namespaces resolve to whichever is reached first.
                foreach (Type t in ts) if (t.Name == simpleName) { found = t; break; }
                if (found != null) break;
            }
        }
        catch { }
        _types[simpleName] = found;  // 未找到也缓存 null, 免得重复扫描
        return found;
    }

    public static object Get(object o, string name)
    {
        if (o == null) return null;
        try
        {
            Type t = o.GetType();
            FieldInfo f = t.GetField(name, BF);
            // Fields are tried before properties, so a field and a property with the same name
            // resolve to the field.
            if (f != null) return f.GetValue(f.IsStatic ? null : o);
            PropertyInfo p = t.GetProperty(name, BF);
            if (p != null && p.CanRead)
            {
                MethodInfo g = p.GetGetMethod(true);
                if (g != null) return p.GetValue(g.IsStatic ? null : o, null);
            }
        }
        catch { }
        return null;
    }

    public static void Set(object o, string name, object v)
    {
        if (o == null) return;
        try
        {
            Type t = o.GetType();
            FieldInfo f = t.GetField(name, BF);
            if (f != null) { f.SetValue(f.IsStatic ? null : o, v); return; }
            PropertyInfo p = t.GetProperty(name, BF);
            if (p != null && p.CanWrite)
            {
                MethodInfo s = p.GetSetMethod(true);
                if (s != null) p.SetValue(s.IsStatic ? null : o, v, null);
            }
        }
        catch { }
    }

    public static object Static(Type t, string name)
    {
        if (t == null) return null;
        try
        {
            foreach (FieldInfo f in t.GetFields(BF))
                if (f.Name == name && f.IsStatic) return f.GetValue(null);
            foreach (PropertyInfo p in t.GetProperties(BF))
            {
                MethodInfo g = p.GetGetMethod(true);
                if (p.Name == name && g != null && g.IsStatic) return p.GetValue(null, null);
            }
        }
        catch { }
        return null;
    }

    public static object Call(object o, string name, params object[] args)
    {
        if (o == null) return null;
        try
        {
            // 只调用参数数目匹配的重载, 调用失败就试下一个
            foreach (MethodInfo m in o.GetType().GetMethods(BF))
            {
                // Overloads are matched only by parameter count; Call(o, "X") passes an empty args
                // array, so only zero-parameter methods named X are tried.
                if (m.Name != name || m.GetParameters().Length != args.Length) continue;
                try { return m.Invoke(m.IsStatic ? null : o, args); }
                catch { }  // 类型不匹配, 下个重载继续
            }
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Non-int values go through Convert, e.g. a boxed 2.7f gives 3 because it rounds; a value that
    /// can't be converted gives 0.
    /// </summary>
    public static int Int(object o) { try { return o == null ? 0 : (o is int ? (int)o : Convert.ToInt32(o)); } catch { return 0; } }
    public static float Num(object o) { try { return o == null ? 0f : (o is float ? (float)o : Convert.ToSingle(o)); } catch { return 0f; } }
    public static string Str(object o) { return o as string; }
    /// <summary>
    /// Only a boxed true gives true; null or any non-bool value reads as false.
    /// </summary>
    public static bool Bool(object o) { return o is bool && (bool)o; }
}
