// Stand-in for Unity's UnityEngine: only what the plug-in calls, and the host's part of making components
// and sending them Awake, Update, OnApplicationQuit and OnDestroy. Not the engine.
using System; using System.Collections.Generic; using System.Reflection;
namespace UnityEngine
{
    public class Object { static readonly List<Object> live=new List<Object>(); protected Object(){lock(live)live.Add(this);}
        // Unity names no order; this one returns the newest live object of the type.
        public static T FindFirstObjectByType<T>() where T:Object{lock(live)for(int i=live.Count-1;i>=0;i--)if(live[i] is T t)return t;return null;} }
    public class Component : Object {}
    public class MonoBehaviour : Component { public bool useGUILayout=true; }
    public class GameObject : Object { readonly List<Component> parts=new List<Component>();
        public T AddComponent<T>() where T:Component,new(){var c=new T();parts.Add(c);Call(c,"Awake");return c;}
        public void SendMessage(string name){foreach(var c in parts.ToArray())Call(c,name);}
        static void Call(Component c,string name)=>c.GetType().GetMethod(name,BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic,null,Type.EmptyTypes,null)?.Invoke(c,null); }
    public static class Time { public static float timeScale=1; }
}
namespace UnityEngine.SceneManagement
{
    public struct Scene {}
    public static class SceneManager { public static Action<Scene,Scene> activeSceneChanged; }
}
