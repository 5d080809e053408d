// Does the host's part: BepInEx loads the plug-in on a GameObject, the game holds a run in gameplay with a live
// player, and Unity sends about two seconds of frames, then the quit. The stand-in game fails the build check.
using System.IO; using System.Threading; using UnityEngine;
BepInEx.Paths.ManagedPath=Path.GetDirectoryName(typeof(PlayerController).Assembly.Location);
var host=new GameObject(); host.AddComponent<ScavlandSurvivalTimer.Plugin>();
new GameObject().AddComponent<PlayerController>(); GameManager.Instance=new GameManager{IsCurrentSceneGameplay=true}; SaveManager.CurrentRunId="example-run";
for(int frame=0;frame<120;frame++){host.SendMessage("Update");Thread.Sleep(16);}
host.SendMessage("OnApplicationQuit"); host.SendMessage("OnDestroy");
