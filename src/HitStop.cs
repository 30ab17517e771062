/*
 * Freezes game time for a real-time duration, then restores the previous time scale; a freeze
 * requested while one runs is ignored.
 */
using UnityEngine;
using System.Collections;

public class HitStop : MonoBehaviour
{
    public static HitStop Instance;
    private bool isFrozen = false;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void Freeze(float duration)
    {
        if (!isFrozen)
        {
            StartCoroutine(DoFreeze(duration));
        }
    }

    private IEnumerator DoFreeze(float duration)
    {
        isFrozen = true;
        float originalTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        // Must count unscaled time, since a scaled wait would never end at a time scale of zero.
        yield return new WaitForSecondsRealtime(duration);
        Time.timeScale = originalTimeScale;
        isFrozen = false;
    }
}
