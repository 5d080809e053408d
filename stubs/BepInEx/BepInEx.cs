// Stand-in for BepInEx 6 (Unity Mono): only what the plug-in calls. Bind keeps no config file; the log goes to the console.
using System;
namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)] public sealed class BepInPlugin : Attribute { public BepInPlugin(string guid,string name,string version){} }
    [AttributeUsage(AttributeTargets.Class,AllowMultiple=true)] public sealed class BepInProcess : Attribute { public BepInProcess(string processName){} }
    /// <summary>
    /// ManagedPath here is a writable field that stays null until a caller sets it; in BepInEx the
    /// loader fills it in at startup.
    /// </summary>
    public static class Paths { public static string ManagedPath; }
}
namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T> { public T Value; }
    public sealed class ConfigFile { public ConfigEntry<T> Bind<T>(string section,string key,T defaultValue,string description)=>new ConfigEntry<T>{Value=defaultValue}; }
}
namespace BepInEx.Logging
{
    public sealed class ManualLogSource { public void LogInfo(object data)=>Console.WriteLine("[Info] "+data); public void LogError(object data)=>Console.WriteLine("[Error] "+data); }
}
namespace BepInEx.Unity.Mono
{
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour { protected Configuration.ConfigFile Config{get;}=new Configuration.ConfigFile(); protected Logging.ManualLogSource Logger{get;}=new Logging.ManualLogSource(); }
}
