/*
 * Drives the SoundManager and TimeManager singletons after launch, covering BGM playback state and
 * mute, then the recovery countdown and its freeze while the app is paused.
 */
using Alleren.Lib;
using UnityEngine;
using Xunit;

public class SoundAndTimerTests : GameTest
{
	[Fact]
	public void BgmPausesRestartsStopsAndIsSilentWhenMuted()
	{
		Launch();
		SoundManager sound = SoundManager.Instance;
		AudioSource bgm = sound.gameObject.GetComponents<AudioSource>()[0];
		Assert.Equal("game_bgm", bgm.clip.name);
		Assert.True(bgm.isPlaying);

		sound.PlayBgm("audio/bgm/bgm_daily.ogg");
		Assert.Equal("bgm_daily", bgm.clip.name);
		sound.PauseBgm();
		Assert.False(bgm.isPlaying);
		sound.RestartBgm();
		Assert.True(bgm.isPlaying);
		sound.StopBgm();
		Assert.False(bgm.isPlaying);

		Data.sound_mute = true;
		sound.SetBgmVolume(0.8f);
		// Mute overrides the requested 0.8, so the volume stays 0.
		Assert.Equal(0f, bgm.volume);
	}

	[Fact]
	public void RecoveryCountdownStartsWhenHeartsRunOutAndStopsInTheBackground()
	{
		Launch();
		TimeManager timer = TimeManager.Instance;
		Data.tap_stamina = 0;
		Data.extra_tap_stamina = 0;
		Game.Run(1f);
		// Once both heart counts are 0 the countdown starts at 86400 seconds, so one second in it
		// reads between 86398 and 86400.
		Assert.InRange(timer.GetAtRecoveryTime(), 86398f, 86400f);

		Game.Run(10f);
		float running = timer.GetAtRecoveryTime();
		Assert.InRange(running, 86388f, 86390f);

		Player.ApplicationPause(true);
		Game.Run(60f);
		Player.ApplicationPause(false);
		// Sixty background seconds leave the countdown within 0.2 of the value it had before the
		// pause.
		Assert.InRange(timer.GetAtRecoveryTime(), running - 0.2f, running);
		Assert.False(timer.CheckTimeRecovery());

		Game.Run(2f);
		timer.ResetRecoveryTime();
		Assert.InRange(timer.GetAtRecoveryTime(), 86399f, 86400f);
	}
}
