/*
 * Keeps the player's music and sound on/off flags, passes them to the AudioKineticSettings asset
 * and raises an event when either flag changes. Initialise loads the main sound bank and reads
 * both flags from PlayerPrefs, with on as the default. It then applies the flags through
 * ResetStates before starting music and ambient sounds on this object. The MusicOn and AudioOn
 * setters go through private setters, which update the settings, notify listeners and save to
 * PlayerPrefs.
 */
using System;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

/// <summary>
/// Government manager of audio and it's sub systems
/// </summary>
public class AudioManager : SingletonMonoBehaviour<AudioManager>
{
    private bool _musicOn;
    private bool _audioOn;

    private event Action<bool> _onAudioStateChanged;
    private event Action<bool> _onMusicStateChanged;

    public event Action<bool> OnMusicStateChanged
    {
        add => _onMusicStateChanged += value;
        remove => _onMusicStateChanged -= value;
    }

    public event Action<bool> OnAudioStateChanged
    {
        add => _onAudioStateChanged += value;
        remove => _onAudioStateChanged -= value;
    }

    private AudioKineticSettings _audioSettings;

    protected override void Initialise()
    {
        _audioSettings = ResourceSingleton<AudioKineticSettings>.Instance;
        _audioSettings.LoadMainSoundBank();

        // A stored 0 means off, while any positive value, or a missing key (default 1), means on.
        _musicOn = PlayerPrefs.GetInt("musicstate", 1) > 0;
        _audioOn = PlayerPrefs.GetInt("audiostate", 1) > 0;

        ResetStates();

        _audioSettings.PlayMusic(gameObject);
        _audioSettings.PlayAmbientSounds(gameObject);

        base.Initialise();
    }

    public bool MusicOn
    {
        get => _musicOn;
        set => SetMusicState(value);
    }

    public bool AudioOn
    {
        get => _audioOn;
        set => SetAudioState(value);
    }

    /// <summary>
    /// Reapplies the cached flags to the settings without raising events or writing PlayerPrefs.
    /// </summary>
    public void ResetStates() 
    {
        _audioSettings.SetAudioState(_audioOn);
        _audioSettings.SetMusicState(_musicOn);
    }

    private void SetMusicState(bool state)
    {
        // An unchanged value returns here, so listeners fire and PlayerPrefs is written only on a
        // real change.
        if (_musicOn == state) return;

        _musicOn = state;
        _audioSettings.SetMusicState(state);
        if (_onMusicStateChanged != null)
        {
            _onMusicStateChanged.Invoke(_musicOn);
        }

        PlayerPrefs.SetInt("musicstate", state ? 1 : 0);
        PlayerPrefs.Save();
    }

    private void SetAudioState(bool state)
    {
        if (_audioOn == state) return;

        _audioOn = state;
        _audioSettings.SetAudioState(state);
        if (_onAudioStateChanged != null)
        {
            _onAudioStateChanged.Invoke(_audioOn);
        }

        PlayerPrefs.SetInt("audiostate", state? 1 : 0);
        PlayerPrefs.Save();

    }
}
