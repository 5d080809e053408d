/*
 * Counts in-game survival time per run for a Unity game loaded through BepInEx, stores each run's
 * seconds as a JSON record, and keeps a one-line text file with the formatted time. Each frame,
 * Update reads a stopwatch, binds the timer to the current run id and advances it only while real
 * gameplay is happening. Snapshots go into dictionaries shared under a lock. A background thread
 * saves them through TimerStore and rewrites the text file, both by a temp-file swap. Scene, load
 * and player events clear the timer's active flag, so time spent across those changes is not
 * counted.
 */
using BepInEx;
using BepInEx.Unity.Mono;
using System; using System.Collections.Generic; using System.Diagnostics; using System.Globalization;
using System.IO; using System.Runtime.Serialization; using System.Runtime.Serialization.Json;
using System.Security.Cryptography; using System.Text; using System.Threading;
using UnityEngine; using UnityEngine.SceneManagement;
namespace ScavlandSurvivalTimer
{
    [BepInPlugin("com.brivolor.survivaltimer", "Scavland Survival Timer", "0.1.1")]
    [BepInProcess("Scavland.exe")]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Awake compares this hex digest with the SHA-256 of the game's Assembly-CSharp.dll; on
        /// any mismatch it throws before subscribing or starting the writer, so ready stays false
        /// and Update does nothing.
        /// </summary>
        const string ExpectedHash="059A9D4A801B4DE2B1659A6D98A0BD24651CD8B5EF57C8CA034EACECA9DB0EC5";
        readonly TimerCore timer=new TimerCore(); readonly System.Diagnostics.Stopwatch clock=System.Diagnostics.Stopwatch.StartNew();
        /// <summary>
        /// gate guards pending, known, pendingText and lastError, which the game thread and the
        /// writer thread share; known caches each run's seconds, so returning to a run reuses the
        /// in-memory value instead of reading the disk again.
        /// </summary>
        readonly object gate=new object(); readonly Dictionary<string,double> pending=new Dictionary<string,double>(), known=new Dictionary<string,double>();
        readonly AutoResetEvent wake=new AutoResetEvent(false); PlayerController player; TimerStore store; Thread writer; string output, pendingText;
        volatile bool stopping; bool ready, subscribed, wasPlaying; double nextFlush, nextFind; string lastError;
        void Awake(){useGUILayout=false;try{using(var sha=SHA256.Create())using(var fs=File.OpenRead(Path.Combine(BepInEx.Paths.ManagedPath,"Assembly-CSharp.dll"))){if(BitConverter.ToString(sha.ComputeHash(fs)).Replace("-","")!=ExpectedHash)throw new InvalidOperationException("Unsupported game build; refresh the read-only adapter.");}
            string dataRoot=Config.Bind("Timer","DataDirectory",Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"BrivoLor","survival-timer"),"Private per-run state and OBS text output. Existing configured paths are preserved. Never stored in game saves.").Value;
            output=Path.Combine(Path.GetFullPath(dataRoot),"obs-time.txt"); store=new TimerStore(Path.Combine(dataRoot,"runs"));
            // The text file gets "Time Survived: 00:00:00" only when it does not exist yet; an
            // existing value stays until the first flush.
            if(!File.Exists(output))TimerStore.AtomicWrite(output,Encoding.UTF8.GetBytes(TimerCore.Format(0)),false);
            PlayerController.OnPlayerCreation+=OnPlayer; PlayerController.OnPlayerDestruction+=OnPlayerGone; SceneManager.activeSceneChanged+=OnScene; GameManager.OnBeforeGameLoaded+=Invalidate; GameManager.OnBeforeNewGameLoaded+=Invalidate; subscribed=true;
            writer=new Thread(WriteLoop){IsBackground=true,Name="Scavland Survival Timer"}; writer.Start(); ready=true; Logger.LogInfo("Survival Timer 0.1.1 ready. OBS Text (GDI+) read from: "+output+"; Browser output via Control Panel: http://127.0.0.1:8795/timer/output");
        }catch(Exception e){Logger.LogError("Survival Timer disabled: "+e);}}
        /// <summary>
        /// OnPlayer only clears the active flag, while Invalidate also queues a snapshot once the
        /// plugin is ready; clearing active makes the next Tick skip the gap across the load or
        /// scene change.
        /// </summary>
        void OnPlayer(PlayerController value){player=value;timer.Invalidate();} void OnPlayerGone(){player=null;Invalidate();} void OnScene(Scene before,Scene after){Invalidate();} void Invalidate(){timer.Invalidate();if(ready)Queue();}
        /// <summary>
        /// Any exception here sets ready to false, which stops all further counting and saving for
        /// the session.
        /// </summary>
        void Update(){if(!ready)return;try{double now=clock.Elapsed.TotalSeconds;
            // Searches for the player at most once per second, for cases where the creation event
            // was missed.
            if(player==null&&now>=nextFind){nextFind=now+1;player=UnityEngine.Object.FindFirstObjectByType<PlayerController>();}
            var id=SaveManager.CurrentRunId; bool loading=Backend.SceneLoading.SceneLoader.IsLoadingScene||GameManager.IsLoadingGame;
            // Binds a new run id only outside loading, in a gameplay scene with a player present;
            // Queue runs first so the outgoing run's seconds are saved before Bind replaces them,
            // and nextFlush=0 forces a write on the next check.
            if(!loading&&player!=null&&GameManager.Instance!=null&&GameManager.Instance.IsCurrentSceneGameplay&&!string.IsNullOrEmpty(id)&&id!=timer.Run){Queue();double stored;lock(gate){if(!known.TryGetValue(id,out stored)){stored=store.Load(id);known[id]=stored;}}timer.Bind(id,stored,now);nextFlush=0;Logger.LogInfo("Tracking run "+id+" at "+TimerCore.Format(stored)+".");}
            bool playing=timer.Run!=null&&id==timer.Run&&!loading&&GameManager.Instance!=null&&GameManager.Instance.IsCurrentSceneGameplay&&!GameManager.IsGamePaused&&Time.timeScale>0&&player!=null&&player.Health!=null&&player.Health.CurrentValue>0;
            // Queues a write once per second, and also at once when playing flips, so a pause or
            // death shows without delay.
            timer.Tick(now,playing); if(now>=nextFlush||playing!=wasPlaying){Queue();nextFlush=now+1;} wasPlaying=playing;
        }catch(Exception e){ready=false;Logger.LogError("Timer stopped to preserve its records: "+e);}}
        /// <summary>
        /// pending is keyed by run, so several runs can wait for the writer, while pendingText
        /// keeps only the latest formatted time.
        /// </summary>
        void Queue(){if(timer.Run==null)return;lock(gate){known[timer.Run]=timer.Seconds;pending[timer.Run]=timer.Seconds;pendingText=TimerCore.Format(timer.Seconds);}wake.Set();}
        /// <summary>
        /// Pending entries are cleared only after every write succeeds, so a failure is retried on
        /// the next wake or after at most one second. stopping is read before each pass, so the
        /// last pass starts after Stop has queued the final seconds.
        /// </summary>
        void WriteLoop(){bool last;do{wake.WaitOne(1000);last=stopping;lock(gate)try{foreach(var k in pending)store.Save(k.Key,k.Value);if(pendingText!=null)TimerStore.AtomicWrite(output,Encoding.UTF8.GetBytes(pendingText),false);pending.Clear();pendingText=null;lastError=null;}catch(Exception e){if(lastError!=e.Message)Logger.LogError("Timer file update failed; will retry: "+e.Message);lastError=e.Message;}}while(!last);}
        void OnApplicationQuit(){Stop();} void OnDestroy(){Stop();}
        /// <summary>
        /// The stopping check makes the second call from OnApplicationQuit or OnDestroy return
        /// early; the event handle is disposed only if the writer ends within 3 seconds, so it is
        /// never disposed while the writer may still be waiting on it.
        /// </summary>
        void Stop(){if(stopping)return;ready=false;if(subscribed){PlayerController.OnPlayerCreation-=OnPlayer;PlayerController.OnPlayerDestruction-=OnPlayerGone;SceneManager.activeSceneChanged-=OnScene;GameManager.OnBeforeGameLoaded-=Invalidate;GameManager.OnBeforeNewGameLoaded-=Invalidate;subscribed=false;}Queue();stopping=true;wake.Set();if(writer!=null&&writer.Join(3000))wake.Dispose();}
    }
    /// <summary>
    /// Tick adds time only when the previous and the current frame were both playing and the gap is
    /// between 0 and 2 seconds: with last=10.0 and now=10.016 it adds 0.016, but a 5-second hitch
    /// adds nothing. Format floors the value and clamps negatives to 0, so 3725.9 gives 01:02:05;
    /// hours are not wrapped.
    /// </summary>
    internal sealed class TimerCore { internal string Run; internal double Seconds; double last; bool active; internal void Bind(string run,double seconds,double now){Run=run;Seconds=seconds;last=now;active=false;} internal void Invalidate(){active=false;} internal void Tick(double now,bool playing){double d=now-last;if(active&&playing&&d>=0&&d<=2&&!double.IsNaN(d))Seconds+=d;last=now;active=playing;} internal static string Format(double seconds){long t=(long)Math.Floor(Math.Max(0,seconds));return string.Format(CultureInfo.InvariantCulture,"Time Survived: {0:00}:{1:00}:{2:00}",t/3600,t/60%60,t%60);} }
    [DataContract] sealed class RunRecord{[DataMember] public string run;[DataMember] public double seconds;[DataMember] public int schema=1;}
    /// <summary>
    /// The file name is the lowercase hex SHA-256 of the UTF-8 run id, so any id maps to a
    /// fixed-length name.
    /// </summary>
    sealed class TimerStore{readonly string root;internal TimerStore(string path){root=Path.GetFullPath(path);Directory.CreateDirectory(root);} internal string StatePath(string run){using(var sha=SHA256.Create())return Path.Combine(root,BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(run))).Replace("-","").ToLowerInvariant()+".json");}
        /// <summary>
        /// Returns 0 only when neither the record nor its .bak exists. It tries the main file
        /// first, then the backup, and returns the first valid record, which must be at most 8192
        /// bytes and name the same run. If both files fail, it throws, which stops the timer in
        /// Update instead of resetting the run.
        /// </summary>
        internal double Load(string run){string path=StatePath(run);if(!File.Exists(path)&&!File.Exists(path+".bak"))return 0;Exception last=null;foreach(var candidate in new[]{path,path+".bak"})if(File.Exists(candidate))try{using(var fs=File.OpenRead(candidate)){if(fs.Length>8192)throw new InvalidDataException("Oversized timer record.");var r=(RunRecord)new DataContractJsonSerializer(typeof(RunRecord)).ReadObject(fs);if(r==null||r.schema!=1||r.run!=run||double.IsNaN(r.seconds)||double.IsInfinity(r.seconds)||r.seconds<0||r.seconds>31557600000d)throw new InvalidDataException("Invalid timer record.");return r.seconds;}}catch(Exception e){last=e;}throw new InvalidDataException("Timer state and backup unreadable; preserved without resetting.",last);}
        /// <summary>
        /// Saves with backup on, so the previous record becomes the .bak that Load falls back to.
        /// </summary>
        internal void Save(string run,double seconds){if(string.IsNullOrEmpty(run)||seconds<0||double.IsNaN(seconds)||double.IsInfinity(seconds))throw new InvalidDataException("Invalid timer value.");using(var ms=new MemoryStream()){new DataContractJsonSerializer(typeof(RunRecord)).WriteObject(ms,new RunRecord{run=run,seconds=seconds});AtomicWrite(StatePath(run),ms.ToArray(),true);}}
        /// <summary>
        /// Writes to a .tmp file and flushes it to disk first. If the target exists, File.Replace
        /// swaps the temp file in and keeps the old file as .bak when backup is set; otherwise the
        /// temp file is moved into place.
        /// </summary>
        internal static void AtomicWrite(string path,byte[] bytes,bool backup){Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));string temp=path+".tmp";using(var fs=new FileStream(temp,FileMode.Create,FileAccess.Write,FileShare.None)){fs.Write(bytes,0,bytes.Length);fs.Flush(true);}if(File.Exists(path))File.Replace(temp,path,backup?path+".bak":null);else File.Move(temp,path);}
    }
}
