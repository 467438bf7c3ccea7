/*
 * A central event hub, reached through Singleton<EventDispatcher>.instance, that lets machines,
 * players, audio and the game controller communicate without references to each other. Each event
 * pairs a delegate type with a Dispatch method. That method invokes the event only when something
 * has subscribed, so dispatching with no listeners does nothing. Durability events carry a string
 * key, and listeners compare it with their own key to decide whether the message is for them.
 * Slider events carry an identifier, and the show event also passes the machine's transform.
 */
using UnityEngine;

public class EventDispatcher : Singleton<EventDispatcher>
{
    public event ChangeDurability ChangeDurabilityHandler;

    public delegate void ChangeDurability(string key, float amount);

    /// <summary>
    /// Handlers run synchronously, in subscription order, before this returns. A MachineScript with
    /// a matching key adds the amount: positive repairs, negative damages.
    /// </summary>
    public void DispatchChangeDurability(string key, float amount)
    {
        ChangeDurabilityHandler?.Invoke(key, amount);
    }

    public event DPSDurability DPSDurabilityHandler;

    public delegate void DPSDurability(string key, float amount);

    /// <summary>
    /// The matching machine stores the amount and adds it to its durability about once per second,
    /// until a change brings it to full.
    /// </summary>
    public void DispatchDPSDurability(string key, float amount)
    {
        DPSDurabilityHandler?.Invoke(key, amount);
    }

    public event ShowDurabilitySlider ShowDurabilitySliderHandler;

    public delegate void ShowDurabilitySlider(string identifier, float value, Transform machineTransform);

    public void DispatchShowDurabilitySlider(string identifier, float value, Transform machineTransform)
    {
        ShowDurabilitySliderHandler?.Invoke(identifier, value, machineTransform);
    }

    public event HideDurabilitySlider HideDurabilitySliderHandler;

    public delegate void HideDurabilitySlider(string identifier);

    public void DispatchHideDurabilitySlider(string identifier)
    {
        HideDurabilitySliderHandler?.Invoke(identifier);
    }

    public event TotalDurabilitySlider TotalDurabilitySliderHandler;

    public delegate void TotalDurabilitySlider(float value);

    /// <summary>
    /// The value passed is a single total, with no key, so every subscriber receives it.
    /// </summary>
    public void DispatchTotalDurabilitySlider(float value)
    {
        TotalDurabilitySliderHandler?.Invoke(value);
    }

    public event IntenseAudio IntenseAudioHandler;

    public event AlarmAudio AlarmAudioHandler;

    public event StopAlarmAudio StopAlarmAudioHandler;

    public delegate void AlarmAudio();
    public delegate void IntenseAudio();
    public delegate void StopAlarmAudio();

    public void DispatchStopAlarmAudio()
    {
        StopAlarmAudioHandler?.Invoke();
    }

    public void DispatchAlarmAudio()
    {
        AlarmAudioHandler?.Invoke();
    }

    public void DispatchIntenseAudio()
    {
        IntenseAudioHandler?.Invoke();
    }

    public event NormalAudio NormalAudioHandler;
    public delegate void NormalAudio();

    public void DispatchNormalAudio()
    {
        NormalAudioHandler?.Invoke();
    }

    public event StageTimer StageTimerHandler;
    public delegate void StageTimer(float value);

    public void DispatchStageTimer(float value)
    {
        // GameController calls this every frame with the remaining time in seconds.
        StageTimerHandler?.Invoke(value);
    }
}
