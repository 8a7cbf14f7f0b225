using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Base of every test: engine state is global, so each test gets a fresh loop, its own PlayerPrefs
/// file and the game's static fields as a new process has them.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", PrefsFile);
        Environment.SetEnvironmentVariable("PLAYFAB_STANDIN_FILE", null);
        Debug.Output = TextWriter.Null;
        Restart();
    }

    /// <summary>What a new launch of the program starts from: no objects, statics as first loaded, the same PlayerPrefs file.</summary>
    protected static void Restart()
    {
        PlayerLoop.Reset();
        GameStatics.Restore();
    }

    public virtual void Dispose()
    {
        PlayerLoop.Reset();
        if (File.Exists(PrefsFile)) File.Delete(PrefsFile);
    }

    /// <summary>The game's static fields, as they were before any game code ran.</summary>
    static class GameStatics
    {
        static readonly List<(FieldInfo field, object value)> initial = Snapshot();

        static List<(FieldInfo, object)> Snapshot()
        {
            var list = new List<(FieldInfo, object)>();
            foreach (var type in typeof(GameTools).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsLiteral && !f.IsInitOnly) list.Add((f, Copy(f.GetValue(null))));
            }
            return list;
        }

        static object Copy(object value) => value is ICollection c && !(value is Array) ? Activator.CreateInstance(value.GetType(), c) : value is Array a ? a.Clone() : value;

        public static void Restore()
        {
            foreach (var (field, value) in initial) field.SetValue(null, Copy(value));
        }
    }
}
