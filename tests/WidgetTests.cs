using UnityEngine;
using Xunit;

public class WidgetTests
{
	[Fact]
	public void TweenUVMovesTheTextureOffsetOverFramesAndWraps()
	{
		World.Fresh();
		GameObject go = new GameObject("uv");
		UITexture texture = go.AddComponent<UITexture>();

		TweenUV tween = TweenUV.Begin(go, 1f, 0.5f);
		Engine.RunFrames(10);
		Assert.Equal(Mathf.Lerp(0f, 0.5f, 10 * Engine.FrameStep), texture.uvRect.x, 3);

		Engine.RunFrames(30);
		Assert.Equal(0.5f, texture.uvRect.x, 4);
		Assert.False(tween.enabled);

		// An offset of a whole texture is the same picture: it wraps back to 0.
		TweenUV.Begin(go, 0.5f, 1f);
		Engine.RunFrames(30);
		Assert.Equal(0f, texture.uvRect.x, 4);
	}
}
