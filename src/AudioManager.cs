/*
 * Plays the game's audio through three AudioSources: one for music, one for general effects and
 * one for spinning-wheel effects. Callers pick a sound by enum value, and switch statements map it
 * to a clip assigned in the Inspector. Music replaces the source's clip, while effects use
 * PlayOneShot and can overlap. A static instance set in Awake gives other code access, and Start
 * begins the main track. The mute methods set volume to 0, or back to 1 only when the matching
 * global mute flag is not set.
 */
using UnityEngine;
using System.Collections;

public class AudioManager : MonoBehaviour {

	public enum MUSIC
	{
		Main,
		Spinning
	}

	public enum SFX
	{
		Tap1,
		Tap2,
		Tap3,
		Tap4,
		TapCritical,
		CoinDrop,
		EnemyDies,
		LevelUp,
		PickUp
	}

	public enum SFXWheel
	{
		PrizeMelody,
		Laugh,
		Coins,
		Chest,
		Gem,
		Treasure,
		RotateTreasureCard
	}

	/// <summary>
	/// musicAS is driven through clip and Play, so a new track replaces the current one; sfxAS and
	/// wheelAS only receive one-shots.
	/// </summary>
	public AudioSource musicAS;
	public AudioSource sfxAS;
	public AudioSource wheelAS;

    [Header ("Tap Sounds")]
	public AudioClip s_tap1; 
	public AudioClip s_tap2; 
	public AudioClip s_tap3;
	public AudioClip s_tap4;
	public AudioClip s_tapCritical; 

	[Header("SpinningWheel")]
	public AudioClip s_prizeMelody;
	public AudioClip s_laugh;

	[Header("Various")]
	public AudioClip s_coinDrop; 
	public AudioClip s_enemyDies; 
	public AudioClip s_levelUp;
	public AudioClip s_pickUp; 

	[Header("Music")]
	public AudioClip m_main;
	public AudioClip m_spinning;

	[Header("SpinningWheel prizes sounds")]
	public AudioClip s_Treasure;
	public AudioClip s_Gem;
	public AudioClip s_Coins;
	public AudioClip s_Chest;

	[Header("SpinningWheel treasures sounds")]
	public AudioClip s_TreasureRotating;

	/// <summary>
	/// Bounds for the random pitch in RandomizeSfx and RandomizeCoins; with these defaults the
	/// pitch varies by up to 7% either side of normal.
	/// </summary>
	public float lowPitchRange = .93f;
	public float highPitchRange = 1.07f;

    public static AudioManager instance = null;

    // Use this for initialization
    void Awake () {
        // Only the first AudioManager to run Awake is stored; any later one leaves instance
        // unchanged and stays active.
        if (instance == null)
        {
            instance = this; 
        }
	}

    private void Start()
    {
         
        PlayMusic(MUSIC.Main);
    }

    public void PlaySFX(SFX effectToPlay)
    {
        // A value outside the enum falls through to default and plays nothing; PlaySFXWheel
        // behaves the same way.
        switch (effectToPlay)
        {
            case SFX.Tap1:
                sfxAS.PlayOneShot(s_tap1);
                break;
            case SFX.Tap2:
                sfxAS.PlayOneShot(s_tap2);
                break;
            case SFX.Tap3:
                sfxAS.PlayOneShot(s_tap3);
                break;
            case SFX.Tap4:
                sfxAS.PlayOneShot(s_tap4);
                break;
            case SFX.TapCritical:
                sfxAS.PlayOneShot(s_tapCritical);
                break;

            case SFX.CoinDrop:
                sfxAS.PlayOneShot(s_coinDrop);
                break;
            case SFX.EnemyDies:
                sfxAS.PlayOneShot(s_enemyDies);
                break;
            case SFX.LevelUp:
                sfxAS.PlayOneShot(s_levelUp);
                break;
            case SFX.PickUp:
                sfxAS.PlayOneShot(s_pickUp);
                break;
            default:
                break;
        }
    }

    public void RandomizeSfx(params AudioClip[] clips)
    {
        // The integer Random.Range excludes its upper bound, so the index runs from 0 to Length -
        // 1; with no clips the range is 0 to 0 and clips[0] throws.
        int randomIndex = Random.Range(0, clips.Length);
        float randomPitch = Random.Range(lowPitchRange, highPitchRange);

        // The pitch stays on the shared sfxAS, so later PlaySFX one-shots also use it until
        // another randomizing call changes it.
        sfxAS.pitch = randomPitch;
		sfxAS.PlayOneShot(clips [randomIndex]);
       
    }
    /// <summary>
    /// Must be run with StartCoroutine; it sets the pitch, waits one frame, then plays the clip.
    /// </summary>
    public IEnumerator RandomizeSfx(AudioClip clip)
    { 
        float randomPitch = Random.Range(lowPitchRange, highPitchRange);

        sfxAS.pitch = randomPitch;

        yield return null;

        sfxAS.PlayOneShot(clip);
    }

    /// <summary>
    /// One cached WaitForSeconds is reused by every RandomizeCoins call, so each call waits one
    /// second of scaled time before playing.
    /// </summary>
    WaitForSeconds normalWait = new WaitForSeconds(1);
    public IEnumerator RandomizeCoins(AudioClip clip)
    {
        float randomPitch = Random.Range(lowPitchRange, highPitchRange);

        sfxAS.pitch = randomPitch;
         
        yield return normalWait;

        sfxAS.PlayOneShot(clip);
    }

    /// <summary>
    /// Assigning the clip and calling Play restarts the track from the beginning, even when that
    /// track is already playing.
    /// </summary>
    public void PlayMusic(MUSIC musicToPlay)
    {
        switch (musicToPlay)
        {
            case MUSIC.Main:
                musicAS.clip = m_main;
                musicAS.Play();
                break;
            case MUSIC.Spinning:
                musicAS.clip = m_spinning;
                musicAS.Play();
                break;
            default:
                break;
        }
    }

    public void PlaySFXWheel(SFXWheel effectToPlay)
    {
        switch (effectToPlay)
        {
            case SFXWheel.PrizeMelody:
                wheelAS.PlayOneShot(s_prizeMelody);
                break;
            case SFXWheel.Laugh:
                wheelAS.PlayOneShot(s_laugh); 
                break;
            case SFXWheel.Coins:
                wheelAS.PlayOneShot(s_Coins);
                break;
            case SFXWheel.Chest:
                wheelAS.PlayOneShot(s_Chest);
                break;
            case SFXWheel.Gem:
                wheelAS.PlayOneShot(s_Gem);
                break;
            case SFXWheel.Treasure:
                wheelAS.PlayOneShot(s_Treasure);
                break;
            case SFXWheel.RotateTreasureCard:
                wheelAS.PlayOneShot(s_TreasureRotating);
                break;
            default:
                break;
        }
    }


    /// <summary>
    /// Passing true silences the given source. Passing false restores full volume only when the
    /// effects mute flag is clear, even when the source is musicAS.
    /// </summary>
    public void MuteSounds( AudioSource source, bool flag)
    {
        if(flag)
        {
            source.volume = 0;
        }
        else
        {
            if (!Global.GlobalVariables.isFXMuted)
                source.volume = 1;
        }
    }

    public void MuteAllSounds(bool flag)
    {
        if (flag)
        {
            sfxAS.volume = 0;
            wheelAS.volume = 0;
        }
        else
        {
            if (!Global.GlobalVariables.isFXMuted)
            {
                sfxAS.volume = 1;
                wheelAS.volume = 1;
            }
        }
    }

    /// <summary>
    /// Unmuting checks the music flag instead of the effects flag, so each channel follows its own
    /// user setting.
    /// </summary>
    public void MuteMusic(bool flag)
    {
        if (flag)
        {
            musicAS.volume = 0;
        }
        else
        {
            if (!Global.GlobalVariables.isMusicMuted)
            {
                musicAS.volume = 1;
            }
        }
    }

    /// <summary>
    /// Reports the state of whichever source is passed, not only the music source.
    /// </summary>
    public bool IsMusicPlaying(AudioSource source)
    {
        return source.isPlaying;
    }
}
