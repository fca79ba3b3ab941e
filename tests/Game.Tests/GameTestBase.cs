using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Base of the tests that run the game: its own persistent data folder, a fresh engine world, and the offline
/// login as the program runs it (ServerInitialiser, ServerAPI.CreateInstance, Player.CreateInstance, LogIn); and the
/// helpers the tests share (serialized fields by reflection, NGUI's click, the text tables, scene objects). They are
/// public so that the static scene helpers (MissionScenes, PopupScene, AttackScenes) use them too.
/// </summary>
public abstract class GameTestBase : IDisposable
{
	protected readonly string m_DataPath;

	protected GameTestBase()
	{
		m_DataPath = Path.Combine(Path.GetTempPath(), GetType().Name + "-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(m_DataPath);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", m_DataPath);
		Engine.Reset();
		ServerAPI.DestroyInstance();
		Player.DestroyInstance();
		MissionLoader.ResetState();
		// The analytics singleton is a plain object: it would keep the components of an earlier test's world.
		SetStatic(typeof(AnalyticsManager), "m_Instance", null);
	}

	public virtual void Dispose()
	{
		// The scenes that a test loads hold no objects, so nothing calls this as a loaded scene does.
		if (LoadingScreen.DoesInstanceExist())
		{
			LoadLevelUtil.FinishedLoading();
		}
		ServerAPI.DestroyInstance();
		Player.DestroyInstance();
		MissionLoader.ResetState();
		Engine.Reset();
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
		Directory.Delete(m_DataPath, true);
	}

	/// <summary>The offline server and the player, as the start makes them, not yet logged in.</summary>
	protected static void StartOffline()
	{
		GameObject startup = new GameObject("Startup");
		ServerInitialiser initialiser = startup.AddComponent<ServerInitialiser>();
		initialiser.UseLocalPlayerData = true;
		AddDLCManager();

		ServerAPI.CreateInstance(initialiser);
		Player.CreateInstance();
	}

	/// <summary>
	/// Logs in on the offline server with the shipped game data and returns the player.
	/// </summary>
	protected static Player LogInOffline()
	{
		StartOffline();
		bool loggedIn = false;
		ServerAPI.EErrorCode? error = null;
		Player.Get().LogIn(null, () => loggedIn = true, a_Error => error = a_Error);
		RunUntil(() => loggedIn || error.HasValue);
		Assert.Null(error);
		return Player.Get();
	}

	/// <summary>As a restart of the program on the same persistent data: the game's singletons and world go.</summary>
	protected static void Restart()
	{
		ServerAPI.DestroyInstance();
		Player.DestroyInstance();
		Engine.Reset();
	}

	/// <summary>The game's DLCManager on its own object: it is internal to the game's assembly; AssetManager needs its
	/// instance.</summary>
	protected static void AddDLCManager()
	{
		new GameObject("DLCManager").AddComponent(typeof(ServerInitialiser).Assembly.GetType("DLCManager"));
	}

	/// <summary>
	/// Ticks the engine until the condition holds; fails the test when it does not within the frames.
	/// </summary>
	/// <summary>What the game logs while a_Action runs; the log is written on to the console too.</summary>
	protected static string CaptureLog(Action a_Action)
	{
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try
		{
			a_Action();
		}
		finally
		{
			Console.SetOut(console);
			console.Write(log.ToString());
		}
		return log.ToString();
	}

	protected static void RunUntil(Func<bool> a_Done, int a_MaxFrames = 600)
	{
		Assert.True(Engine.RunUntil(a_Done, a_MaxFrames), "the engine ran out of frames");
	}

	/// <summary>Sets a serialized (possibly private) field, walking up the base classes.</summary>
	public static void Set(object a_Target, string a_Field, object a_Value)
	{
		Field(a_Target.GetType(), a_Field).SetValue(a_Target, a_Value);
	}

	/// <summary>Reads a serialized (possibly private) field, walking up the base classes.</summary>
	public static T Get<T>(object a_Target, string a_Field)
	{
		return (T)Field(a_Target.GetType(), a_Field).GetValue(a_Target);
	}

	/// <summary>The field a_Name of a_Type or of one of its base classes.</summary>
	public static FieldInfo Field(Type a_Type, string a_Name)
	{
		for (Type t = a_Type; t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(a_Name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
			if (f != null)
			{
				return f;
			}
		}
		throw new MissingFieldException(a_Type.Name, a_Name);
	}

	/// <summary>Static state of a game class (as a fresh app run has it).</summary>
	public static void SetStatic(Type a_Type, string a_Field, object a_Value)
	{
		a_Type.GetField(a_Field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, a_Value);
	}

	/// <summary>NGUI's click: the OnClick message to every script of the object.</summary>
	public static void Click(GameObject a_Button)
	{
		a_Button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>The pre and main text tables, loaded as StartupScreen loads them.</summary>
	public static void LoadTexts()
	{
		bool done = false;
		CoroutineExecutor.Get().StartCoroutine(LoadTextsCoroutine(() => done = true));
		RunUntil(() => done);
	}

	private static IEnumerator LoadTextsCoroutine(Action a_Done)
	{
		yield return Localization.instance.LoadPreLocalisation();
		yield return Localization.instance.LoadMainLocalisation();
		a_Done();
	}

	/// <summary>A new object (under a_Parent when given) carrying a component of type T.</summary>
	public static T Add<T>(string a_Name, GameObject a_Parent = null) where T : Component
	{
		GameObject go = new GameObject(a_Name);
		if (a_Parent != null)
		{
			go.transform.parent = a_Parent.transform;
		}
		return go.AddComponent<T>();
	}

	/// <summary>A popup prefab's copy, closed, as the scene holds it.</summary>
	protected static OkCancelPopup ClosedPopup(string a_Path)
	{
		GameObject popup = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(a_Path));
		popup.SetActive(false);
		return popup.GetComponent<OkCancelPopup>();
	}

	/// <summary>An animation clip a_Length seconds long.</summary>
	public static AnimationClip Clip(string a_Name, float a_Length)
	{
		AnimationClip clip = new AnimationClip();
		clip.name = a_Name;
		Set(clip, "m_Length", a_Length);
		return clip;
	}

	/// <summary>The text key of the popup's label object a_Label.</summary>
	protected static string Key(OkCancelPopup a_Popup, string a_Label)
	{
		return a_Popup.transform.Find(a_Label).GetComponent<UILabel>().localize.key;
	}

	/// <summary>The store stand-in is static: back to unpaid, with nothing left owned.</summary>
	protected static void ResetStore()
	{
		Unibiller.PretendStoreAnswers(StandInPurchaseAnswer.Cancelled);
		foreach (PurchaseEvent purchase in Unibiller.GetUnconsumedPurchases())
		{
			Unibiller.ConsumePurchase(purchase.PurchasedItemId);
		}
	}
}
