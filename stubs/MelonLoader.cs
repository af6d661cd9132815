// Stand-in for MelonLoader, the mod loader, which does not run here. Each mod gets its own
// logger, writing to standard output with the mod's name in front, and its own Harmony instance.
using System;
using System.Collections;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; }
        public HarmonyLib.Harmony HarmonyInstance { get; }

        protected MelonMod()
        {
            var name = GetType().Assembly.GetName().Name;
            LoggerInstance = new MelonLogger.Instance(name);
            HarmonyInstance = new HarmonyLib.Harmony(name);
        }

        public virtual void OnInitializeMelon() { }

        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
    }

    // Names the mod class of an assembly; the loader creates only the class named here.
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author) => SystemType = type;

        public Type SystemType { get; }
    }

    public static class MelonCoroutines
    {
        // There are no frames here: the coroutine runs through to its end at once.
        public static void Start(IEnumerator routine)
        {
            while (routine.MoveNext()) { }
        }
    }

    public static class MelonLogger
    {
        public class Instance
        {
            private readonly string _name;

            public Instance(string name) => _name = name;

            public void Msg(string text) => Console.WriteLine($"[{_name}] {text}");

            public void Error(string text) => Console.WriteLine($"[{_name}] [ERROR] {text}");
        }
    }
}
