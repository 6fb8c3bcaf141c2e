using VelraVel.Common.Runtime.Attributes;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

/// <summary>
/// The Wwise names the game uses: its sound bank, the music and ambience events, and the state
/// groups that switch all sound and the music on or off.
/// </summary>
[ResourceSingleton("Assets/Resources/Settings", false)]
public class AudioKineticSettings : ResourceSingleton<AudioKineticSettings>
{
    [SerializeField]
    private string _mainSoundBank = "Main";
    [SerializeField]
    private string _musicEvent = "Play_Music";
    [SerializeField]
    private string _ambientSoundsEvent = "Play_Ambience";
    [SerializeField]
    private string _audioStateGroup = "Audio";
    [SerializeField]
    private string _musicStateGroup = "Music";
    [SerializeField]
    private string _onState = "On";
    [SerializeField]
    private string _offState = "Off";

    public void LoadMainSoundBank()
    {
        uint bankId;
        AkSoundEngine.LoadBank(_mainSoundBank, out bankId);
    }

    public void PlayMusic(GameObject gameObject)
    {
        AkSoundEngine.PostEvent(_musicEvent, gameObject);
    }

    public void PlayAmbientSounds(GameObject gameObject)
    {
        AkSoundEngine.PostEvent(_ambientSoundsEvent, gameObject);
    }

    public void SetAudioState(bool on)
    {
        AkSoundEngine.SetState(_audioStateGroup, on ? _onState : _offState);
    }

    public void SetMusicState(bool on)
    {
        AkSoundEngine.SetState(_musicStateGroup, on ? _onState : _offState);
    }
}
