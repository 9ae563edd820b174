/*
 * Drives the audio manager directly and reads what its sources did from the game's log: the start
 * music, every effect once on its source, randomised pitch, delayed effects, and mute rules that
 * the global flags override.
 */
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using Global;
using UnityEngine;
using Xunit;

public class AudioTests
{
	[Fact]
	public void MusicAndEffectsPlayOnTheirSourcesAndMuteAsTheSettingsAllow()
	{
		if (Isolated.Enter(this)) return;
		Game.Start();
		Game.Run("wait 0.02");
		AudioManager audio = AudioManager.instance;
		Game.InOrder("[AudioSource] Music plays m_main");

		foreach (AudioManager.SFX sfx in System.Enum.GetValues(typeof(AudioManager.SFX)))
			audio.PlaySFX(sfx);
		foreach (AudioManager.SFXWheel sfx in System.Enum.GetValues(typeof(AudioManager.SFXWheel)))
			audio.PlaySFXWheel(sfx);
		string sfxClips = "s_tap1 s_tap2 s_tap3 s_tap4 s_tapCritical s_coinDrop s_enemyDies s_levelUp s_pickUp";
		string wheelClips = "s_prizeMelody s_laugh s_Coins s_Chest s_Gem s_Treasure s_TreasureRotating";
		// Each enum value plays once and in enum order, the plain effects on the SFX source and
		// the wheel's on the Wheel source, so the log must match the two clip lists exactly.
		Assert.Equal(sfxClips.Split(' ').Select(c => "SFX " + c).Concat(wheelClips.Split(' ').Select(c => "Wheel " + c)),
			Regex.Matches(Isolated.Log, @"\] (\w+) plays once (\w+)").Select(m => m.Groups[1].Value + " " + m.Groups[2].Value));

		audio.RandomizeSfx(audio.s_tap1, audio.s_tap2);
		// A randomised tap picks one of the two clips, with a pitch within 7% of 1.
		Assert.InRange(audio.sfxAS.pitch, 0.93f, 1.07f);
		Assert.Matches(@"plays once s_tap[12] at volume 1, pitch \d\.\d\d\s*$", Isolated.Log);

		// The coroutines are stepped by hand: the first step only yields (null for the one-frame
		// delay), so nothing plays until the second step.
		IEnumerator afterAFrame = audio.RandomizeSfx(audio.s_laugh), afterASecond = audio.RandomizeCoins(audio.s_Coins);
		afterAFrame.MoveNext();
		afterASecond.MoveNext();
		Assert.Null(afterAFrame.Current);
		Assert.DoesNotMatch("SFX plays once s_(laugh|Coins)", Isolated.Log);
		afterAFrame.MoveNext();
		afterASecond.MoveNext();
		Game.InOrder("SFX plays once s_laugh", "SFX plays once s_Coins");

		audio.PlayMusic(AudioManager.MUSIC.Spinning);
		Game.InOrder("Music plays m_spinning");

		audio.MuteMusic(true);
		audio.MuteAllSounds(true);
		// With the global mute flags set, unmuting leaves all three sources silent. Once the flags
		// are cleared, the wheel source stays at 0 because only music and the SFX source are
		// unmuted again.
		GlobalVariables.isMusicMuted = GlobalVariables.isFXMuted = true;
		audio.MuteMusic(false);
		audio.MuteAllSounds(false);
		audio.MuteSounds(audio.sfxAS, false);
		Assert.Equal(new[] { 0f, 0f, 0f }, new[] { audio.musicAS.volume, audio.sfxAS.volume, audio.wheelAS.volume });
		GlobalVariables.isMusicMuted = GlobalVariables.isFXMuted = false;
		audio.MuteMusic(false);
		audio.MuteSounds(audio.sfxAS, false);
		Assert.Equal(new[] { 1f, 1f, 0f }, new[] { audio.musicAS.volume, audio.sfxAS.volume, audio.wheelAS.volume });
	}
}
