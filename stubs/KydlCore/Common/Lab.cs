// Stands in for KydlCore's Lab support: the hook attribute, the test arena and the in-game test runner.
// RunInGameTests(type, includeNonPublic): its bool says whether private test methods run too.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace KydlCore.Common
{
    // Marks a static method that the Lab calls by its name.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TestHookAttribute : Attribute
    {
        public TestHookAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public static class TestArena
    {
        public static readonly Vector3 Position = new Vector3(0f, 30f, 0f);

        public static string MovePlayer()
        {
            if (Player.m_localPlayer == null) return "no player";
            Player.m_localPlayer.transform.position = Position;
            return "player moved to " + Position;
        }
    }

    // Runs each static method of the type that takes nothing and returns a string, and counts the
    // PASS, FAIL and SKIP answers.
    public static class TestLabSupport
    {
        public static string RunInGameTests(Type tests, bool includeNonPublic)
        {
            BindingFlags flags = BindingFlags.Static | BindingFlags.Public | (includeNonPublic ? BindingFlags.NonPublic : 0);
            string[] lines = tests.GetMethods(flags)
                .Where(m => m.ReturnType == typeof(string) && m.GetParameters().Length == 0)
                .Select(m => m.Name + ": " + Run(m))
                .ToArray();
            Func<string, int> count = word => lines.Count(l => l.Contains(": " + word + ":"));
            return string.Join("\n", lines) + "\n" + count("PASS") + " PASS, " + count("FAIL") + " FAIL, " + count("SKIP") + " SKIP";
        }

        private static string Run(MethodInfo test)
        {
            try { return (string)test.Invoke(null, null); }
            catch (TargetInvocationException e) { return "FAIL: " + e.InnerException.Message; }
        }
    }
}
