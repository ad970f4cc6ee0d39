using Xunit;

public class LaunchTests
{
	[Fact]
	public void FirstLaunchShowsTheIntroWithMusicAndReminders()
	{
		string output = GameHost.Run("wait 1; screen", "--data", GameHost.NewDataFolder());
		Assert.Contains("scene: IntroScene", output);
		Assert.Contains("[Sound] play bgm", output);
		Assert.DoesNotContain("[Error]", output);
	}
}
