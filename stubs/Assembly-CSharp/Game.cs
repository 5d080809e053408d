// Stand-in for the game's Assembly-CSharp: only the state the plug-in reads, settable, with no game behind it.
using System;
public class PlayerController : UnityEngine.MonoBehaviour { public static Action<PlayerController> OnPlayerCreation; public static Action OnPlayerDestruction; public Health Health=new Health(); }
public class Health { public float CurrentValue=100; }
public class GameManager { public static GameManager Instance; public static bool IsLoadingGame, IsGamePaused; public static Action OnBeforeGameLoaded, OnBeforeNewGameLoaded; public bool IsCurrentSceneGameplay; }
public static class SaveManager { public static string CurrentRunId; }
namespace Backend.SceneLoading { public static class SceneLoader { public static bool IsLoadingScene; } }
