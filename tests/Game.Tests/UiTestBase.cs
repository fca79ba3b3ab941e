using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Base of the tests of screens, popups and scene components: builds their objects as a scene does (a registered
/// builder, so the engine fills unset references with blank placeholders and runs Awake), sets serialized fields as
/// the scene file would, clicks through NGUI's OnClick message and loads the text tables as the start does.
/// </summary>
public abstract class UiTestBase : GameTestBase
{
	private const string c_SceneName = "UiTestScene";

	/// <summary>Loads a scene whose objects a_Builder creates; Awake has run when this returns, Start on the next tick.</summary>
	protected static void BuildScene(Action a_Builder)
	{
		Engine.RegisterScene(c_SceneName, a_Builder);
		Application.LoadLevel(c_SceneName);
	}

	/// <summary>A new object (under a_Parent when given) carrying a component of type T.</summary>
	protected static T Add<T>(string a_Name, GameObject a_Parent = null) where T : Component
	{
		GameObject go = new GameObject(a_Name);
		if (a_Parent != null)
		{
			go.transform.parent = a_Parent.transform;
		}
		return go.AddComponent<T>();
	}

	/// <summary>Sets a serialized (possibly private) field, walking up the base classes.</summary>
	protected static void Set(object a_Target, string a_Field, object a_Value)
	{
		Field(a_Target.GetType(), a_Field).SetValue(a_Target, a_Value);
	}

	protected static T Get<T>(object a_Target, string a_Field)
	{
		return (T)Field(a_Target.GetType(), a_Field).GetValue(a_Target);
	}

	/// <summary>NGUI's click: the OnClick message to every script of the object.</summary>
	protected static void Click(GameObject a_Button)
	{
		a_Button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>The pre and main text tables, loaded as StartupScreen loads them.</summary>
	protected static void LoadTexts()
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

	/// <summary>Static state of a game class (as a fresh app run has it).</summary>
	protected static void SetStatic(Type a_Type, string a_Field, object a_Value)
	{
		a_Type.GetField(a_Field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, a_Value);
	}

	private static FieldInfo Field(Type a_Type, string a_Name)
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
}
