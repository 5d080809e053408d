using System; using System.IO; using System.Reflection; using System.Threading; using BepInEx; using ScavlandSurvivalTimer; using UnityEngine; using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization=true)]
public class PluginTests
{
    const BindingFlags Field=BindingFlags.Instance|BindingFlags.NonPublic;
    static object Get(Plugin p,string name)=>typeof(Plugin).GetField(name,Field).GetValue(p);
    static void Set(Plugin p,string name,object value)=>typeof(Plugin).GetField(name,Field).SetValue(p,value);
    static TimerCore Timer(Plugin p)=>(TimerCore)Get(p,"timer");
    static (GameObject,Plugin) Load(){Paths.ManagedPath=Path.GetDirectoryName(typeof(PlayerController).Assembly.Location);var host=new GameObject();var p=host.AddComponent<Plugin>();
        // Static game state is reset on every load, so a test never inherits the run id or pause
        // flag left by an earlier one.
        new GameObject().AddComponent<PlayerController>();GameManager.Instance=new GameManager{IsCurrentSceneGameplay=true};GameManager.IsGamePaused=false;SaveManager.CurrentRunId="run-a";return (host,p);}
    /// <summary>Sets what Awake sets after the build check, which the stand-in game fails.</summary>
    static (GameObject,Plugin,string) Start(){var (host,p)=Load();string dir=Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString("N"));Set(p,"output",Path.Combine(dir,"obs-time.txt"));Set(p,"store",new TimerStore(Path.Combine(dir,"runs")));
        // The thread is a background thread, so a test that fails before Quit cannot keep the test
        // process alive.
        var writer=new Thread(()=>typeof(Plugin).GetMethod("WriteLoop",Field).Invoke(p,null)){IsBackground=true};Set(p,"writer",writer);writer.Start();Set(p,"ready",true);return (host,p,dir);}
    /// <summary>
    /// Frames sends Update about every 20 ms until the wall-clock time runs out, so played time is
    /// only approximate and the tests check ranges or whole seconds.
    /// </summary>
    static void Frames(GameObject host,double seconds){var end=DateTime.UtcNow.AddSeconds(seconds);do{host.SendMessage("Update");Thread.Sleep(20);}while(DateTime.UtcNow<end);}
    static void Quit(GameObject host){host.SendMessage("OnApplicationQuit");host.SendMessage("OnDestroy");}

    [Fact] public void OtherGameBuildIsRefused(){var (host,p)=Load();Frames(host,0.1);
        Assert.False((bool)Get(p,"ready"));Assert.Null(Get(p,"writer"));Assert.Null(PlayerController.OnPlayerCreation);Assert.Null(GameManager.OnBeforeGameLoaded);Assert.Null(Timer(p).Run);}
    [Fact] public void CountsOnlyLiveUnpausedPlay(){var (host,p,_)=Start();Frames(host,1.2);
        Assert.Equal("run-a",Timer(p).Run);double played=Timer(p).Seconds;Assert.InRange(played,1,1.5);
        // Two paused frames a second apart, then one unpaused frame: none of them may add time.
        GameManager.IsGamePaused=true;host.SendMessage("Update");Thread.Sleep(1000);host.SendMessage("Update");GameManager.IsGamePaused=false;host.SendMessage("Update");
        Assert.Equal(played,Timer(p).Seconds);Quit(host);}
    [Fact] public void ResumesFromRecordOrMemoryAndQueuesThePreviousRun(){var (host,p,_)=Start();var store=(TimerStore)Get(p,"store");store.Save("run-b",3600);Frames(host,1.5);double played=Timer(p).Seconds;
        // Switching to run-b picks up its stored 3600 seconds, and run-a's seconds are handed to
        // the writer; the 200 ms sleep gives the writer time to save them.
        SaveManager.CurrentRunId="run-b";host.SendMessage("Update");Assert.Equal("run-b",Timer(p).Run);Assert.InRange(Timer(p).Seconds,3600,3600.1);Thread.Sleep(200);Assert.Equal(played,store.Load("run-a"));
        // Going back to run-a must restore exactly the seconds it had, with nothing added for the
        // switch.
        SaveManager.CurrentRunId="run-a";host.SendMessage("Update");Assert.Equal(played,Timer(p).Seconds);Quit(host);}
    [Fact] public void QuitWritesTextAndRecord(){var (host,p,dir)=Start();Frames(host,1.5);Quit(host);
        Assert.False(((Thread)Get(p,"writer")).IsAlive);Assert.Equal("Time Survived: 00:00:01",File.ReadAllText(Path.Combine(dir,"obs-time.txt")));Assert.Equal(Timer(p).Seconds,((TimerStore)Get(p,"store")).Load("run-a"));}
    /// <summary>
    /// The output's parent path is a file, so every write fails until that file is deleted.
    /// </summary>
    [Fact] public void FailedWriteIsLoggedOnceAndRetried(){var (host,p,dir)=Start();string blocker=Path.Combine(dir,"blocked"),output=Path.Combine(blocker,"obs-time.txt");File.WriteAllText(blocker,"");Set(p,"output",output);
        var log=new StringWriter();var console=Console.Out;Console.SetOut(log);try{Frames(host,2.5);File.Delete(blocker);Thread.Sleep(1200);}finally{Console.SetOut(console);}
        // Splitting gives two pieces only when the message appears exactly once. About 2.5 s
        // played floors to 00:00:02 after the retry.
        Assert.Equal(2,log.ToString().Split("Timer file update failed").Length);Assert.Equal("Time Survived: 00:00:02",File.ReadAllText(output));Quit(host);}
    /// <summary>
    /// Both the record and its backup are unreadable, so the plug-in must stop and leave both files
    /// as they were.
    /// </summary>
    [Fact] public void UnreadableRecordStopsTimerAndIsKept(){var (host,p,_)=Start();var store=(TimerStore)Get(p,"store");string path=store.StatePath("run-a");File.WriteAllText(path,"{");File.WriteAllText(path+".bak","no");
        Frames(host,0.1);Quit(host);Assert.False((bool)Get(p,"ready"));Assert.Equal("{",File.ReadAllText(path));Assert.Equal("no",File.ReadAllText(path+".bak"));}
}
