/*
 * Plays looping background music on the required AudioSource, plus an alarm loop on a second
 * source created in Awake. Both respond to EventDispatcher audio events. Normal and intense music
 * share the main source and replace each other. The alarm plays on top at quarter volume and is
 * started or stopped on its own.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioManagerScript : MonoBehaviour
{
    public AudioClip alarmAudio;
    public AudioClip intenseAudio;
    public AudioClip normalAudio;

    private AudioSource audioSource;
    private AudioSource secondarySource;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        secondarySource = gameObject.AddComponent<AudioSource>();
    }

    private void Start()
    {
        // Subscribing in Start, after Awake has created both sources, means no handler can run
        // against a missing source.
        Singleton<EventDispatcher>.instance.StopAlarmAudioHandler += StopPlayingAlarmAudio;
        Singleton<EventDispatcher>.instance.AlarmAudioHandler += PlayAlarmAudio;
        Singleton<EventDispatcher>.instance.IntenseAudioHandler += PlayIntenseAudio;
        Singleton<EventDispatcher>.instance.NormalAudioHandler += PlayNormalAudio;

        audioSource.clip = normalAudio;
        audioSource.loop = true;
        audioSource.Play();

        secondarySource.clip = alarmAudio;
        secondarySource.loop = true;
        secondarySource.volume = 0.25f;
        secondarySource.enabled = true;
    }

    public void PlayNormalAudio()
    {
        // Comparing clips makes repeated dispatches harmless: the track restarts only on a real
        // switch between the two clips.
        if (audioSource.clip != normalAudio)
        {
            audioSource.clip = normalAudio;
            audioSource.Play();
        }
    }

    public void PlayIntenseAudio()
    {
        if (audioSource.clip != intenseAudio)
        {
            audioSource.clip = intenseAudio;
            audioSource.Play();
        }
    }

    public void PlayAlarmAudio()
    {
        // The isPlaying check stops repeated alarm dispatches from restarting the loop.
        if (!secondarySource.isPlaying)
        {
            secondarySource.Play();
        }
    }

    public void StopPlayingAlarmAudio()
    {
        if (secondarySource.isPlaying)
        {
            secondarySource.Stop();
        }
    }
}
