/*
 * Controls one player with a single key: holding the key set by controlScheme (1 to 4) thrusts
 * along the facing axis, and releasing it spins the player, with alternate schemes spinning in
 * opposite directions. Speed is clamped every physics step. Touching another player pushes them
 * away with an impulse. Leaving a Boundary trigger or an outside call to HandleDeath ends the
 * player once: the body is frozen and handed to GameManager, or the object is destroyed when no
 * GameManager exists.
 */
using UnityEngine;

public class PlayerScript : MonoBehaviour
{
    [Header("Player Sprites")]
    public Sprite player1Sprite;
    public Sprite player2Sprite;
    public Sprite player3Sprite;
    public Sprite player4Sprite;

    [Header("Player Movement")]
    public float rotationSpeed = 90f;
    public float moveForce = 10f;
    public float maxSpeed = 5f;
    public float linearDrag = 2f;
    public bool flipMovementDirection = true;

    [Header("Push Settings")]
    public float pushForce = 3f;

    [Header("Player Info")]
    public int playerId;
    public bool isAlive = true;

    public int controlScheme;

    public enum Team { Blue, Red }
    public Team team;

    private Rigidbody2D rb;
    private Collider2D col;
    private SpriteRenderer spriteRenderer;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        col = GetComponent<Collider2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        // Frozen rotation means only transform.Rotate turns the player, so collisions cannot spin
        // it.
        rb.drag = linearDrag;
        rb.freezeRotation = true;

        // Assign sprite based on control scheme
        if (spriteRenderer != null)
        {
            // Awake reads controlScheme at instantiation, so it must already be serialized; values
            // outside 1 to 4 keep the prefab's sprite.
            switch (controlScheme)
            {
                case 1:
                    spriteRenderer.sprite = player1Sprite;
                    break;
                case 2:
                    spriteRenderer.sprite = player2Sprite;
                    break;
                case 3:
                    spriteRenderer.sprite = player3Sprite;
                    break;
                case 4:
                    spriteRenderer.sprite = player4Sprite;
                    break;
            }
        }
    }

    // Thrust is a continuous force, so it is added once per physics step, not once per frame.
    void FixedUpdate()
    {
        if (!isAlive) return;

        HandleControls();
        LimitSpeed();
    }

    private void HandleControls()
    {
        // When flipped, thrust goes toward the sprite's local down instead of up.
        Vector2 moveDir = flipMovementDirection ? -transform.up : transform.up;

        // Inside FixedUpdate, Time.deltaTime is the fixed step, so the spin is rotationSpeed
        // degrees per second.
        switch (controlScheme)
        {
            case 1: // Space
                if (Input.GetKey(KeyCode.Space))
                    rb.AddForce(moveDir * moveForce);
                else
                    transform.Rotate(0, 0, rotationSpeed * Time.deltaTime);
                break;

            case 2: // Return
                if (Input.GetKey(KeyCode.Return))
                    rb.AddForce(moveDir * moveForce);
                else
                    transform.Rotate(0, 0, -rotationSpeed * Time.deltaTime);
                break;

            case 3: // Tab
                if (Input.GetKey(KeyCode.Tab))
                    rb.AddForce(moveDir * moveForce);
                else
                    transform.Rotate(0, 0, rotationSpeed * Time.deltaTime);
                break;

            case 4: // Backspace
                if (Input.GetKey(KeyCode.Backspace))
                    rb.AddForce(moveDir * moveForce);
                else
                    transform.Rotate(0, 0, -rotationSpeed * Time.deltaTime);
                break;
        }
    }

    private void LimitSpeed()
    {
        // Only the magnitude is clamped and the direction is kept: velocity (6, 8) with maxSpeed 5
        // becomes (3, 4).
        if (rb.velocity.magnitude > maxSpeed)
            rb.velocity = rb.velocity.normalized * maxSpeed;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        PlayerScript otherPlayer = collision.collider.GetComponent<PlayerScript>();
        if (otherPlayer != null && otherPlayer != this)
        {
            // The direction points from this player to the other; both players receive this
            // callback, so each pushes the other away.
            Vector2 pushDirection = (otherPlayer.transform.position - transform.position).normalized;
            Rigidbody2D otherRb = otherPlayer.GetComponent<Rigidbody2D>();
            if (otherRb != null)
            {
                otherRb.AddForce(pushDirection * pushForce, ForceMode2D.Impulse);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Boundary"))
        {
            HandleDeath(false);
        }
    }

    public void HandleDeath(bool killedByLaser)
    {
        // This guard means a sword hit and a boundary exit in the same frame report only one
        // death.
        if (!isAlive) return;

        isAlive = false;
        Debug.Log($"Player {playerId} died (by laser: {killedByLaser})");

        if (rb != null)
        {
            rb.velocity = Vector2.zero;
            // Zero velocity plus kinematic stops physics from moving the body, and disabling the
            // collider prevents further hits.
            rb.isKinematic = true;
        }

        if (col != null)
            col.enabled = false;

        if (GameManager.Instance != null)
        {
            // When a GameManager exists, this object is not destroyed here, and what happens to it
            // is left to HandlePlayerDeath.
            GameManager.Instance.HandlePlayerDeath(this, killedByLaser);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void Hide()
    {
        if (spriteRenderer != null)
            spriteRenderer.enabled = false;
    }
}
