using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Open the HQ (BaseEditor.Awake in a base_editor scene built as the scene holds it; Start needs the scene's
/// art and stops early, see the report) and move around the base (SwipeTracker and CameraBehaviourPanning, the
/// plain classes BaseEditor and its camera controller drive).
/// </summary>
public class HQSceneTests : HQTestBase
{
	[Fact]
	public void BaseEditorAwakeWiresTheInputAndHudButtons()
	{
		LogInWithBase();
		BaseEditor editor = null;
		InputManager input = null;
		BaseEditorHudScreen hud = null;
		Engine.RegisterScene(LoadLevelUtil.BaseEditorSceneName, () =>
		{
			new GameObject("PopupManager").AddComponent<PopupManager>();
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			GameObject rig = new GameObject("CameraRig");
			BaseEditorCameraController controller = rig.AddComponent<BaseEditorCameraController>();
			rig.AddComponent<PostRotate>();
			Set(controller, "m_CameraTransform", camera.transform);
			GameObject menuObject = new GameObject("BaseEditorMenu");
			BaseEditorMenu menu = menuObject.AddComponent<BaseEditorMenu>();
			foreach (Type screen in new[] { typeof(BaseEditorHudScreen), typeof(MissionScreen), typeof(EventBriefingScreen), typeof(ShopScreen), typeof(ManagePlayerScreen), typeof(AlliesScreen), typeof(ChallengesScreen) })
			{
				GameObject go = new GameObject(screen.Name);
				go.transform.parent = menuObject.transform;
				go.AddComponent(screen);
			}
			hud = menuObject.GetComponentInChildren<BaseEditorHudScreen>();
			GameObject editorObject = new GameObject("BaseEditor");
			input = editorObject.AddComponent<InputManager>();
			editor = editorObject.AddComponent<BaseEditor>();
			Set(editor, "m_BaseEditorMenu", menu);
			Set(editor, "m_CameraController", controller);
		});

		Application.LoadLevel(LoadLevelUtil.BaseEditorSceneName);

		Assert.True(input.EnablePinch);
		Assert.NotNull(hud.NewsButtonListener.onClick);
		Assert.NotNull(hud.HQButtonListener.onClick);
		Assert.NotNull(hud.CollectButtonListener.onClick);
		Assert.NotNull(hud.AddStructureButtonListener.onClick);
	}

	[Fact]
	public void SwipesAndPansFollowTheFinger()
	{
		// BaseEditor's SwipeTracker: fast and mostly horizontal within 0.2 s, else no swipe.
		SwipeTracker swipe = new SwipeTracker();
		swipe.Start(Vector2.zero);
		swipe.Update(0.1f, new Vector2(Screen.dpi, 10));
		Assert.Equal(SwipeTracker.SwipeKind.SwipeLeft, swipe.Finish());
		swipe.Start(Vector2.zero);
		swipe.Update(0.1f, new Vector2(-Screen.dpi, 0));
		Assert.Equal(SwipeTracker.SwipeKind.SwipeRight, swipe.Finish());
		swipe.Start(Vector2.zero);
		swipe.Update(0.3f, new Vector2(Screen.dpi, 0));
		Assert.Equal(SwipeTracker.SwipeKind.None, swipe.Finish());
		swipe.Start(Vector2.zero);
		swipe.Update(0.1f, new Vector2(Screen.dpi, 2 * Screen.dpi));
		Assert.Equal(SwipeTracker.SwipeKind.None, swipe.Finish());

		// BaseEditorCameraController's panning: the grabbed ground point stays under the finger, then momentum decays.
		Transform camera = new GameObject("Camera").transform;
		CameraBehaviourPanning panning = new CameraBehaviourPanning(camera, 2.0f, 120);
		panning.StartManualPanning(Vector3.zero);
		Engine.Tick();
		panning.UpdateManualPanning(new Vector3(-3, 0, 0));
		panning.Update(true);
		Assert.Equal(new Vector3(3, 0, 0), camera.position);
		panning.StopManualPanning();
		Assert.False(panning.IsControlling());
		Assert.True(panning.PanVelocity.x > 0);
		float speed = panning.PanVelocity.x;
		Engine.Tick();
		panning.Update(true);
		Assert.True(camera.position.x > 3);
		Assert.True(panning.PanVelocity.x < speed);
		panning.Update(false);
		Assert.Equal(Vector3.zero, panning.PanVelocity);
	}
}
