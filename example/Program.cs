// The example host: loads LoginScene, runs the engine loop paced to the wall clock, prints what
// Debug logs and passes each command typed on standard input to the scene (see README):
// call TARGET.Method args | set TARGET.member value | show TARGET.member | wait SECONDS |
// press KEY... | axis NAME VALUE | gui LABEL | quit
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>
    /// Reaches public, private, instance and static members alike.
    /// </summary>
    private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

    public static void Main()
    {
        Scenes.Register();
        SceneManager.LoadScene("LoginScene");
        Engine.Paced = true;
        var lines = new BlockingCollection<string>();
        // Standard input is read on a background thread, so a blocked ReadLine never stops frames
        // from running; lines queue up until the loop takes them.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        float resumeAt = 0;
        while (true)
        {
            Engine.Frame();
            // Frames keep running during a wait: "wait 2" at Time.time 5 returns 7, and the next
            // command is taken on the first frame whose time reaches 7.
            if (Time.time < resumeAt) continue;
            // TryTake does not block, so at most one command runs per frame and frames continue
            // while the queue is empty.
            if (lines.TryTake(out string line))
            {
                try
                {
                    resumeAt = Run(line.Trim());
                }
                catch (Exception e)
                {
                    // A failed command only prints its message and the loop goes on; an exception
                    // thrown inside a method invoked through reflection arrives wrapped, so the
                    // inner one is shown.
                    Console.WriteLine("! " + (e is TargetInvocationException ? e.InnerException : e).Message);
                }
            }
            else if (lines.IsCompleted) return;
        }
    }

    /// <summary>Runs one command; returns the game time until which the next one waits.</summary>
    private static float Run(string line)
    {
        // Splits on whitespace but keeps a double-quoted run as one word without its quotes: call
        // A.B "x y" 3 gives call, A.B, x y, 3.
        string[] words = Regex.Matches(line, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToArray();
        if (words.Length == 0) return 0;
        // Raw text after the second word, kept with its spaces and quotes for set; with two words
        // or fewer it is empty.
        string rest = words.Length > 2 ? line.Substring(line.IndexOf(words[1]) + words[1].Length).Trim() : "";
        switch (words[0])
        {
            case "call":
                var (target, method) = Split(words[1]);
                object holder = Resolve(target);
                // The overload is picked by parameter count alone, taking the first method whose
                // count equals the words after the name; none matching throws and is printed.
                MethodInfo info = Members(holder, method).OfType<MethodInfo>().First(m => m.GetParameters().Length == words.Length - 2);
                object[] args = info.GetParameters().Select((p, i) => Convert(words[i + 2], p.ParameterType)).ToArray();
                // Static methods are invoked without a target; instance methods run on the
                // component that declares them when the holder is a GameObject.
                object result = info.Invoke(info.IsStatic ? null : Owner(holder, info), args);
                if (result != null && !(result is Task)) Console.WriteLine("= " + Show(result));
                return 0;
            case "set":
                var (setTarget, member) = Split(words[1]);
                object setHolder = Resolve(setTarget);
                MemberInfo field = Members(setHolder, member).First(m => m is FieldInfo || m is PropertyInfo);
                object owner = Owner(setHolder, field);
                Type type = field is FieldInfo f ? f.FieldType : ((PropertyInfo)field).PropertyType;
                // The value comes from the raw rest, so spaces survive: set A.text "a b" stores a
                // b.
                object value = Convert(rest.Trim('"'), type);
                if (field is FieldInfo fi) fi.SetValue(owner, value); else ((PropertyInfo)field).SetValue(owner, value);
                // A player types the text and then confirms it.
                if (owner is TMP_InputField input && member == "text") input.onEndEdit.Invoke(input.text);
                return 0;
            case "show":
                Console.WriteLine(words[1] + " = " + Show(Resolve(words[1])));
                return 0;
            case "wait":
                return Time.time + float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
            case "press":
                // Key names match KeyCode without regard to case; all but the last key are held
                // while the last one goes down: press LeftShift Tab holds shift over a Tab press.
                KeyCode[] keys = words.Skip(1).Select(k => Enum.Parse<KeyCode>(k, true)).ToArray();
                foreach (KeyCode held in keys.Take(keys.Length - 1)) Input.SetKey(held, true);
                Input.SetKeyDown(keys.Last());
                // One frame runs inside the command so the scene sees the keys together, and the
                // held keys are released after it.
                Engine.Frame();
                foreach (KeyCode held in keys.Take(keys.Length - 1)) Input.SetKey(held, false);
                return 0;
            case "axis":
                Input.SetAxis(words[1], float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture));
                return 0;
            case "gui":
                GUILayout.Click(line.Substring(3).Trim());
                return 0;
            case "quit":
                Environment.Exit(0);
                return 0;
        }
        throw new ArgumentException("unknown command " + words[0]);
    }

    private static (string, string) Split(string path)
    {
        // Splits at the last dot: A.b.c gives A.b and c; a path with no dot makes Substring throw,
        // which Main reports.
        int dot = path.LastIndexOf('.');
        return (path.Substring(0, dot), path.Substring(dot + 1));
    }

    /// <summary>
    /// A path: a scene object's name, a component's type name or a static class, then members.
    /// Returns the value, or a Type for a static class.
    /// </summary>
    private static object Resolve(string path)
    {
        // Each later part is read from the value so far, so a null partway along makes the next
        // step throw.
        string[] parts = path.Split('.');
        object current = GameObject.Find(parts[0]);
        if (current == null)
        {
            Type type = FindType(parts[0]) ?? throw new ArgumentException("nothing named " + parts[0]);
            // For a Unity object type, the first loaded instance stands for it; with none, the
            // Type itself is used so its static members stay reachable.
            current = typeof(UnityEngine.Object).IsAssignableFrom(type) ? UnityEngine.Object.FindObjectOfType(type) ?? (object)type : type;
        }
        foreach (string part in parts.Skip(1))
        {
            MemberInfo member = Members(current, part).FirstOrDefault() ?? throw new ArgumentException("no member " + part);
            object owner = Owner(current, member);
            current = member switch
            {
                FieldInfo f => f.GetValue(owner),
                PropertyInfo p => p.GetValue(owner),
                MethodInfo m => m.Invoke(owner, null),
                _ => null
            };
        }
        return current;
    }

    private static Type FindType(string name)
    {
        // Matches the simple name across every loaded assembly, ignoring namespaces, so the first
        // type found wins when two share a name.
        return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == name);
    }

    /// <summary>The members of that name: of the object, else of the components of a GameObject.</summary>
    private static MemberInfo[] Members(object holder, string name)
    {
        Type type = holder as Type ?? holder.GetType();
        MemberInfo[] members = type.GetMember(name, Any);
        // Components are searched only when the GameObject itself has no member of that name, so a
        // GameObject member such as name or tag hides a component's.
        if (members.Length == 0 && holder is GameObject go)
        {
            members = go.GetComponents<Component>().SelectMany(c => c.GetType().GetMember(name, Any)).ToArray();
        }
        return members;
    }

    private static object Owner(object holder, MemberInfo member)
    {
        bool isStatic = member switch { MethodInfo m => m.IsStatic, FieldInfo f => f.IsStatic, PropertyInfo p => p.GetMethod.IsStatic, _ => false };
        if (holder is Type || isStatic) return null;
        if (holder is GameObject go && !member.DeclaringType.IsInstanceOfType(go)) return go.GetComponent(member.DeclaringType);
        return holder;
    }

    private static object Convert(string text, Type type)
    {
        if (type == typeof(string)) return text;
        if (type.IsEnum) return Enum.Parse(type, text, true);
        if (type == typeof(Color))
        {
            // A Color is four comma-separated floats, r,g,b,a: 1,0,0,1 is opaque red; fewer than
            // four throw.
            float[] c = text.Split(',').Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new Color(c[0], c[1], c[2], c[3]);
        }
        if (type == typeof(GameObject)) return GameObject.Find(text);
        if (typeof(Component).IsAssignableFrom(type)) return Resolve(text) is GameObject go ? go.GetComponent(type) : Resolve(text);
        return System.Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    private static string Show(object value)
    {
        // Lists print as [a, b], each item shown the same way so nested lists nest brackets;
        // strings are kept whole, and null prints as null.
        if (value is IEnumerable list && !(value is string)) return "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]";
        return value?.ToString() ?? "null";
    }
}
