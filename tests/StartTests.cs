using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	private static UILabel Label(string name)
	{
		return Object.FindObjectsOfType<UILabel>().FirstOrDefault(label => label.name == name);
	}

	[Fact]
	public void BootRunsTheSplashWithTheSettingsVersionAndItsProgress()
	{
		World.Fresh();
		Program.Boot();

		Assert.True(Engine.RunUntil(() => Label("m_versionText") != null && Label("m_versionText").text == "v1.0.0", 300));
		Assert.Equal("SplashHD", Application.loadedLevelName);

		Assert.True(Engine.RunUntil(() => !string.IsNullOrEmpty(Label("m_progressText").text), 300));
		string progress = Label("m_progressText").text;
		Assert.Contains("ApplicationSettingsBehaviour (Ready", progress);
		Assert.Contains("SettingData (", progress);
		Assert.InRange(Object.FindObjectOfType<UISlider>().value, 0.01f, 1.5f);
	}
}
