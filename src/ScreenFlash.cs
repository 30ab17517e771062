using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Single scene-wide overlay image used for one-shot flashes and a looping alarm.
/// </summary>
public class ScreenFlash : MonoBehaviour
{
    public static ScreenFlash Instance;

    [SerializeField] private Image flashImage;
    private Coroutine alarmCoroutine;

    void Awake()
    {
        // Only the first instance is kept; a later duplicate destroys its whole GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        if (flashImage != null)
        {
            flashImage.color = Color.clear;
        }
    }

    /// <summary>
    /// Fades from color to clear over duration seconds; it is a coroutine, so the caller must start
    /// it. A duration of zero makes t infinite and the fade ends in one frame.
    /// </summary>
    public IEnumerator Flash(Color color, float duration)
    {
        if (flashImage == null)
        {
            yield break;
        }

        // Set the flash color
        flashImage.color = color;

        // Fade out over time
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime / duration;
            flashImage.color = Color.Lerp(color, Color.clear, t);
            yield return null;
        }

        // The last Lerp may have overshot t past 1, so the colour is set to clear exactly.
        flashImage.color = Color.clear;
    }

    // Starts an alarm flash with a pulsing effect.
    // Each pulse goes from clear to 'color' then back to clear.
    public void StartAlarm(Color color, float pulseDuration = 1.0f)
    {
        // Only one alarm runs at a time; starting a new one replaces the old.
        if (alarmCoroutine != null)
        {
            StopCoroutine(alarmCoroutine);
        }

        alarmCoroutine = StartCoroutine(AlarmPulse(color, pulseDuration));
    }

    // Stops any running alarm and resets the flash image to clear.
    public void StopAlarm()
    {
        if (alarmCoroutine != null)
        {
            StopCoroutine(alarmCoroutine);
            alarmCoroutine = null;
        }

        if (flashImage != null)
        {
            flashImage.color = Color.clear;
        }
    }

    // Coroutine that pulses the flash image between clear and the target color.
    // This uses two phases: show (lerp from clear to color) and hide (lerp from color back to clear).
    private IEnumerator AlarmPulse(Color color, float pulseDuration)
    {
        if (flashImage == null)
        {
            yield break;
        }

        while (true)
        {
            // Show phase: fade from clear to target color.
            float t = 0f;
            while (t < 1f)
            {
                // Each half takes pulseDuration/2, so the default 1 second gives 0.5 seconds in
                // and 0.5 seconds out.
                t += Time.deltaTime / (pulseDuration / 2);
                flashImage.color = Color.Lerp(Color.clear, color, t);
                yield return null;
            }

            // Hide phase: fade back from target color to clear.
            t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / (pulseDuration / 2);
                flashImage.color = Color.Lerp(color, Color.clear, t);
                yield return null;
            }
        }
    }
}
