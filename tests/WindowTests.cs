/*
 * Checks the message window: each tween opens and closes it back where it started, and finish
 * callbacks run in order with auto-close and a title that follows the language. Each case starts
 * its own scene and settles between Open and Close.
 */
using System;
using UnityEngine;
using Xunit;

public class WindowTests
{
	[Fact]
	public void EveryTweenOpensAndClosesTheWindowBackWhereItStarted()
	{
		foreach(MessageWindow.TweenType tween in Enum.GetValues(typeof(MessageWindow.TweenType)))
		{
			Scene scene = Play.Start();
			MessageWindow window = scene.messageWindow;
			window.openTweenType = window.closeTweenType = tween;
			Transform shown = window.window.transform;
			Vector3 position = shown.localPosition;
			Vector3 scale = shown.localScale;

			window.Open();
			Assert.True(window.window.activeSelf && window.fillter.activeSelf);
			// endMyFillter is up only while a tween runs; with None the text shows at once.
			Assert.Equal(tween != MessageWindow.TweenType.None, window.endMyFillter.activeSelf);
			Assert.False(window.textMesh.gameObject.activeSelf && tween != MessageWindow.TweenType.None);
			scene.Settle();
			Assert.True(window.textMesh.gameObject.activeSelf);
			Assert.False(window.endMyFillter.activeSelf);
			Assert.Equal((position, scale), (shown.localPosition, shown.localScale));

			window.Close();
			// With no tween the window hides at once; otherwise it stays up until the close tween
			// ends.
			Assert.Equal(tween != MessageWindow.TweenType.None, window.window.activeSelf);
			scene.Settle();
			Assert.False(window.window.activeSelf || window.fillter.activeSelf || window.textMesh.gameObject.activeSelf);
			// The slides end 480 units to the side, right for Slide_Right and left for Slide_Left;
			// the others return x to where it began.
			Assert.Equal(position.x, shown.localPosition.x + (tween == MessageWindow.TweenType.Slide_Right ? -480 : tween == MessageWindow.TweenType.Slide_Left ? 480 : 0), 3);
		}
	}

	[Fact]
	public void CallbacksRunInOrderAutoCloseClosesAndTheTitleFollowsTheLanguage()
	{
		Scene scene = Play.Start();
		MessageWindow window = scene.messageWindow;
		Recorder recorder = new GameObject("Recorder").AddComponent<Recorder>();
		window.openFinishMethodList.Add(new CallMethod(recorder.gameObject, "Record", "opened 1"));
		// A null entry in the list is skipped, and the other two calls keep their order.
		window.openFinishMethodList.Add(null);
		window.openFinishMethodList.Add(new CallMethod(recorder.gameObject, "Record", "opened 2"));
		window.closeFinishMethodList.Add(new CallMethod(recorder.gameObject, "Record", "closed"));
		window.autoCloseTime = 1;

		Application.systemLanguage = SystemLanguage.Japanese;
		window.Open();
		scene.Settle();
		Assert.Equal(window.titleJp, window.titleLabel.text);
		Assert.Equal(new[] { "opened 1", "opened 2" }, recorder.calls);
		Application.systemLanguage = SystemLanguage.English;
		// At 0.9 seconds the window is still open and its title follows the new language; by 1.1
		// seconds the one-second auto-close has run.
		scene.Wait(0.9f);
		Assert.True(window.openFlag);
		Assert.Equal(window.titleEn, window.titleLabel.text);

		scene.Wait(0.2f);
		Assert.False(window.openFlag);
		scene.Settle();
		Assert.Equal(new[] { "opened 1", "opened 2", "closed" }, recorder.calls);
		Assert.False(window.window.activeSelf);
	}
}
