/*
 * Shows a laser beam between two points that pulses in width, then fades and retracts before
 * removing itself, killing any player that enters it. Init places and scales the beam and starts
 * the coroutine, so a laser that is never initialised is never removed.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(BoxCollider2D))]
public class GrowingLaser : MonoBehaviour
{
    [Header("Laser Settings")]
    public float lifetime = 2f;
    public float baseWidth = 0.2f;
    
    public float pulseSpeed = 2f;
    public float pulseAmount = 0.3f;
    
    [Header("Fade Out")]
    public float fadeOutStartTime = 1.5f;
    
    private SpriteRenderer spriteRenderer;
    private BoxCollider2D col;
    private float elapsedTime = 0f;
    private Vector3 laserScale;
    private Vector3 startPoint;
    private Vector3 endPoint;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        col = GetComponent<BoxCollider2D>();
        
        // Disable any scaling conflicts
        spriteRenderer.drawMode = SpriteDrawMode.Tiled;
    }

    public void Init(Vector3 firePos, Vector3 targetPos)
    {
        startPoint = firePos;
        endPoint = targetPos;
        
        // Calculate direction and distance
        Vector3 direction = targetPos - firePos;
        float distance = direction.magnitude;
        // Degrees from the x axis, so the beam's local x runs from the fire point to the target.
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        
        // Position and rotation
        Vector3 midPoint = (firePos + targetPos) / 2f;
        transform.position = midPoint;
        transform.rotation = Quaternion.Euler(0, 0, angle);
        
        //scale
        laserScale = new Vector3(distance, baseWidth, 1f);
        transform.localScale = laserScale;
        
        //  collider size
        col.size = new Vector2(1f, 1f);
        // A unit collider in local space is stretched by the transform scale, so the hit area
        // covers the distance along the beam and the current width across it.
        col.offset = Vector2.zero;
        
        StartCoroutine(PulsateAndFade());
    }

    IEnumerator PulsateAndFade()
    {
        elapsedTime = 0f;
        Color originalColor = spriteRenderer.color;
        float alpha = originalColor.a;

        while (elapsedTime < lifetime)
        {
            elapsedTime += Time.deltaTime;
            
            // Calculate pulsation
            float pulseValue = 1f + pulseAmount * Mathf.Sin(elapsedTime * pulseSpeed * Mathf.PI);
            
            // Apply pulsation
            Vector3 newScale = laserScale;
            // Width swings between (1 - pulseAmount) and (1 + pulseAmount) times the base; with
            // pulseSpeed 2, one cycle takes 1 second, so the defaults give 0.14 to 0.26.
            newScale.y = laserScale.y * pulseValue;
            transform.localScale = newScale;
            
            // Fade out at end
            if (elapsedTime > fadeOutStartTime)
            {
                // Runs from 0 to 1 over the time left after the fade starts: with the defaults, at
                // 1.75 seconds it is 0.5, so alpha is halved and the length is at 75 percent.
                float fadeProgress = (elapsedTime - fadeOutStartTime) / (lifetime - fadeOutStartTime);
                alpha = Mathf.Lerp(originalColor.a, 0f, fadeProgress);
                spriteRenderer.color = new Color(originalColor.r, originalColor.g, originalColor.b, alpha);
                
                // Shrink horizontally as it fades
                float shrinkProgress = fadeProgress * fadeProgress; // Quadratic ease in
                // The beam is centred on the midpoint, so shrinking x pulls both ends in toward
                // it.
                newScale.x = Mathf.Lerp(laserScale.x, 0, shrinkProgress);
                transform.localScale = newScale;
            }
            
            yield return null;
        }
        
        Destroy(gameObject);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        PlayerScript player = other.GetComponent<PlayerScript>();
        if (player != null)
        {
            player.HandleDeath(true);
        }
    }
}
