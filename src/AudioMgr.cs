/*
 * Plays music and sound effects on two AudioSources, one per channel, created on first use and
 * kept across scene loads. Play loads clips from Resources/Audio and does nothing when that
 * channel's saved switch is off. Stop, Pause and Resume act on one channel, or on both with Any.
 * FadeOut runs a coroutine that lowers the volume in real time and then stops the sources. The
 * fading field lets Play leave the volume alone during a fade and lets StopFadeOut cancel the fade
 * and restore full volume.
 */
using UnityEngine;
using System.Collections;

public class AudioMgr : MonoSingleton<AudioMgr> {
    // Indexed by AudioChannel: BGM, Sound.
    AudioSource[] sources;
    Coroutine fading;

    void Awake() {
        // The sources and any playing clip survive a scene change.
        DontDestroyOnLoad(gameObject);
    }

    public override bool Initial() {
        // The sources are created only once; later calls find the array and return. Sound mute
        // follows the saved switch from the start, while music is gated in Play instead.
        if (sources == null) {
            sources = new AudioSource[] { gameObject.AddComponent<AudioSource>(), gameObject.AddComponent<AudioSource>() };
            sources[(int)AudioChannel.Sound].mute = !GamePrefs.SoundSwitch;
        }
        return true;
    }

    AudioSource[] Sources(AudioChannel channel) {
        Initial();
        // Any returns both sources and any other channel a one-item array, so callers can loop
        // over the result either way.
        return channel == AudioChannel.Any ? sources : new AudioSource[] { sources[(int)channel] };
    }

    public void Play(string name) {
        Play(name, AudioChannel.Sound, true);
    }

    public void Play(string name, AudioChannel channel, bool once) {
        // A switched-off channel drops the request before any clip is loaded.
        if (channel == AudioChannel.BGM ? !GamePrefs.MusicSwitch : !GamePrefs.SoundSwitch) {
            return;
        }
        AudioClip clip = string.IsNullOrEmpty(name) ? null : Resources.Load<AudioClip>("Audio/" + name);
        if (clip == null) {
            Log.W("Audio clip not found: " + name);
            return;
        }
        // A new clip replaces whatever that channel was playing. Play(name) always sets loop to
        // false.
        AudioSource source = Sources(channel)[0];
        source.clip = clip;
        source.loop = !once;
        // A finished fade leaves the volume at 0; only a running fade keeps control of it.
        if (fading == null) {
            source.volume = 1;
        }
        source.Play();
    }

    public void Stop(AudioChannel channel) {
        foreach (AudioSource source in Sources(channel)) {
            source.Stop();
        }
    }

    public void Pause(AudioChannel channel) {
        foreach (AudioSource source in Sources(channel)) {
            source.Pause();
        }
    }

    public void Resume(AudioChannel channel) {
        foreach (AudioSource source in Sources(channel)) {
            source.UnPause();
        }
    }

    public void StopAll() {
        StopFadeOut();
        Stop(AudioChannel.Any);
    }

    public void SoundSwitch(bool on) {
        GamePrefs.SoundSwitch = on;
        // Sound is muted rather than stopped, so a playing effect keeps its position.
        Sources(AudioChannel.Sound)[0].mute = !on;
    }

    public void MusicSwitch(bool on) {
        GamePrefs.MusicSwitch = on;
        // Turning music off stops the BGM. Turning it back on does not restart it; only the next
        // Play does.
        if (!on) {
            Stop(AudioChannel.BGM);
        }
    }

    public void FadeOut(AudioChannel channel, float seconds) {
        // Any earlier fade is cancelled first, which also resets every volume to 1 before the new
        // fade starts.
        StopFadeOut();
        fading = StartCoroutine(FadeOutBeh(Sources(channel), seconds));
    }

    public void StopFadeOut() {
        if (fading != null) {
            StopCoroutine(fading);
            fading = null;
        }
        // Volumes reset to 1 even when no fade was running.
        foreach (AudioSource source in Sources(AudioChannel.Any)) {
            source.volume = 1;
        }
    }

    IEnumerator FadeOutBeh(AudioSource[] targets, float seconds) {
        float start = Time.realtimeSinceStartup;
        float t = 0;
        // Yielding first lets FadeOut store this coroutine before it can finish.
        while (t < 1) {
            yield return null;
            // Real time is used, so the fade advances while Time.timeScale is 0. A zero or
            // negative length finishes on the first frame. Over 2 seconds, 0.5 s in gives t = 0.25
            // and volume 0.75.
            t = seconds > 0 ? Mathf.Clamp01((Time.realtimeSinceStartup - start) / seconds) : 1;
            foreach (AudioSource source in targets) {
                source.volume = 1 - t;
            }
        }
        foreach (AudioSource source in targets) {
            source.Stop();
        }
        fading = null;
    }
}
