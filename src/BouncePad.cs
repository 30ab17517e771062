using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Collider2D))]
public class BouncePad : MonoBehaviour
{
    [Header("Bounce Settings")]
    public float knockbackForce = 8f;
    public bool resetVelocityBeforeBounce = true;

    [Header("Effects")]
    public bool addCameraShake = true;
    public float shakeIntensity = 0.1f;
    public float shakeDuration = 0.1f;

    // Rotation settings of bodies that an earlier bounce still holds frozen
    private readonly Dictionary<Rigidbody2D, bool> originalFreezeRotations = new Dictionary<Rigidbody2D, bool>();
    
    private void Awake()
    {
        // Ensure the collider isn't a trigger
        Collider2D col = GetComponent<Collider2D>();
        // Collision callbacks only fire on non-trigger colliders, so the pad forces this off.
        if (col != null)
            col.isTrigger = false;
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Check if player or bomb hits the bounce pad
        if (!collision.collider.CompareTag("Player") && 
            !collision.collider.CompareTag("Bomb"))
            return;

        // attachedRigidbody also finds a body on a parent object, unlike a component lookup on the
        // collider itself.
        Rigidbody2D rb = collision.collider.attachedRigidbody;
        if (rb == null) return;
        
        // Calculate bounce direction (from pad center to object)
        Vector2 bounceDir = (collision.transform.position - transform.position).normalized;
        // Make sure we have a valid direction
        if (bounceDir.sqrMagnitude < 0.001f) bounceDir = Vector2.up;
        
        // Debug visualization of bounce direction
        Debug.DrawLine(transform.position, transform.position + (Vector3)bounceDir * 3f, Color.cyan, 0.5f);
        
        // Store current rotation setting, unless an earlier bounce still holds it frozen
        originalFreezeRotations.TryAdd(rb, rb.freezeRotation);
        bool originalFreezeRotation = originalFreezeRotations[rb];
        
        // Force rotation to be frozen during bounce to prevent spinning
        rb.freezeRotation = true;
        
        // Reset velocity if needed
        if (resetVelocityBeforeBounce)
        {
            // Clearing velocity first makes every bounce the same strength no matter how fast the
            // object arrived.
            rb.velocity = Vector2.zero;
        }
        
        // Apply an impulse for a consistent bounce
        rb.AddForce(bounceDir * knockbackForce, ForceMode2D.Impulse);
        
        Debug.Log("Applied bounce force: " + knockbackForce + " in direction " + bounceDir);
        
        // Add camera shake for feedback
        if (addCameraShake && CameraShake.Instance != null)
        {
            CameraShake.Instance.Shake(shakeDuration, shakeIntensity);
        }
        
        // Reset rotation behavior after a short delay
        StartCoroutine(RestoreRotation(rb, originalFreezeRotation));
    }
    
    private IEnumerator RestoreRotation(Rigidbody2D rb, bool originalSetting)
    {
        yield return new WaitForSeconds(0.2f);
        originalFreezeRotations.Remove(rb);
        // The object may have been destroyed during the wait; Unity's null check covers that.
        if (rb != null)
        {
            rb.freezeRotation = originalSetting;
        }
    }
}
