// Stand-in for MelonLoader: the mod base class, its logger and the MelonInfo attribute, with only the members that the mod and the host stand-in use.
using System;
using System.Reflection;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance;

        public MelonMod()
        {
            LoggerInstance = new MelonLogger.Instance(GetType().Assembly.GetCustomAttribute<MelonInfoAttribute>().Name);
        }

        public virtual void OnApplicationStart()
        {
        }

        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
        }

        public virtual void OnSceneWasInitialized(int buildIndex, string sceneName)
        {
        }

        public virtual void OnUpdate()
        {
        }
    }

    public static class MelonLogger
    {
        public class Instance
        {
            string name;

            public Instance(string name)
            {
                this.name = name;
            }

            public void Msg(object txt)
            {
                // Messages only go to the console here, with no timestamp, whereas MelonLoader
                // also writes them to its log file.
                Console.WriteLine("[" + name + "] " + txt);
            }

            public void Warning(object txt)
            {
                Msg("[Warning] " + txt);
            }

            public void Error(object txt)
            {
                Msg("[Error] " + txt);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public Type SystemType;
        public string Name;
        public string Version;
        public string Author;

        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }
    }
}
