/*
 * Runs a bomb fuse: the countdown drops by the frame time, the child text shows whole seconds
 * left, the sprite steps through three stages, and a red screen alarm starts once at four seconds.
 * At zero it stops the alarm, shakes the camera, spawns the explosion prefab and destroys itself;
 * until then, bumps from physics bodies push it away.
 */
using UnityEngine;
using TMPro;

public class Bomb : MonoBehaviour
{
    public GameObject explosionPrefab;
    [Header("Explosion Settings")]
    public float countdown = 10f;
    
    [Header("Push Settings")]
    public float pushForce = 5f;

    [Header("Bomb Sprites")]
    public Sprite initialSprite;
    public Sprite middleSprite;
    public Sprite finalSprite;

    [Header("UI")]
    public TextMeshProUGUI bombText;

    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private bool exploded = false;
    private bool alarmStarted = false;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        
        // Make sure there's a SpriteRenderer
        if (spriteRenderer == null)
        {
            Debug.LogError("No SpriteRenderer found on bomb GameObject!");
        }
        else if (initialSprite != null)
        {
            // Set initial sprite
            spriteRenderer.sprite = initialSprite;
        }
        
        // Find the text component in the children
        FindBombText();
    }
    
    private void FindBombText()
    {
        // Replaces any Inspector-assigned value with the first TextMeshProUGUI on this object or
        // its children.
        bombText = GetComponentInChildren<TextMeshProUGUI>();
        
        if (bombText == null)
        {
            Debug.LogWarning("Could not find TextMeshProUGUI in children of " + gameObject.name);
        }
    }

    void Update()
    {
        countdown -= Time.deltaTime;
        
        // Update text if found
        if (bombText != null && !exploded)
        {
            // Rounds up and clamps at zero: 3.2 seconds left reads 4, and a frame that overshoots
            // past zero reads 0.
            bombText.text = Mathf.Ceil(Mathf.Max(countdown, 0)).ToString();
        }
        
        // Update sprite based on countdown
        UpdateSprite();
        
        if (countdown <= 4f && !alarmStarted)
        {
            alarmStarted = true;
            ScreenFlash.Instance.StartAlarm(new Color(1f, 0f, 0f, 0.3f), 1.2f);
        }

        if (countdown <= 0f && !exploded)
            Explode();
    }
    
    private void UpdateSprite()
    {
        if (spriteRenderer == null || exploded)
            return;
            
        // Above 7 seconds shows the initial sprite, from 7 to just above 4 the middle one, and at
        // 4 and below the final one; a missing sprite keeps the current one.
        if (countdown <= 4f)
        {
            if (finalSprite != null && spriteRenderer.sprite != finalSprite)
                spriteRenderer.sprite = finalSprite;
        }
        else if (countdown <= 7f)
        {
            if (middleSprite != null && spriteRenderer.sprite != middleSprite)
                spriteRenderer.sprite = middleSprite;
        }
        else
        {
            if (initialSprite != null && spriteRenderer.sprite != initialSprite)
                spriteRenderer.sprite = initialSprite;
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.GetComponent<Rigidbody2D>() != null)
        {
            // Points from the other body to the bomb, so the impulse pushes the bomb away; if the
            // two positions coincide, the direction is zero and there is no push.
            Vector2 dir = (transform.position - collision.transform.position).normalized;
            rb.AddForce(dir * pushForce, ForceMode2D.Impulse);
        }
    }

    void Explode()
    {
        exploded = true;
        ScreenFlash.Instance.StopAlarm();
        CameraShake.Instance.Shake(0.4f, 0.5f);
        if (explosionPrefab != null)
        {
            Instantiate(explosionPrefab, transform.position, Quaternion.identity);
        }
        Destroy(gameObject);
    }
}
