/*
 * Plays a death fall: each frame the object moves down, spins and shrinks linearly to nothing over
 * its lifetime, then destroys itself; quitting stops the loop.
 */
using UnityEngine;
using System.Collections;

public class FallingSpriteEffect : MonoBehaviour
{
    [Header("Fall Effect Settings")]
    public float fallSpeed = 2f;
    public float rotationSpeed = 180f;
    public float shrinkSpeed = 1.5f;
    public float lifetime = 2f;

    private bool isQuitting = false;

    void OnApplicationQuit()
    {
        isQuitting = true;
    }

    void Start()
    {
        StartCoroutine(FallAndDestroy());
        // With a lifetime above two seconds, this timed destroy ends the effect before the shrink
        // completes.
        Destroy(gameObject, 2f); // Destroy after 2 seconds regardless
    }

    private IEnumerator FallAndDestroy()
    {
        Vector3 originalScale = transform.localScale;
        float elapsed = 0f;
        while (elapsed < lifetime && !isQuitting)
        {
            elapsed += Time.deltaTime;
            // Move down
            transform.Translate(Vector3.down * fallSpeed * Time.deltaTime, Space.World);
            // Rotate
            transform.Rotate(0f, 0f, rotationSpeed * Time.deltaTime);
            // Shrink so it disappears
            float scale = Mathf.Lerp(1f, 0f, elapsed / lifetime);
            // Scales by the remaining fraction of the lifetime, so at 1 of 2 seconds the object is
            // half its starting size.
            transform.localScale = originalScale * scale;
            yield return null;
        }
        if (!isQuitting && this != null && gameObject != null)
        {
            Destroy(gameObject);
        }
    }
}
