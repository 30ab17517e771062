/*
 * Handles a sword's trigger contacts. Touching another Sword-tagged trigger is a clash. A cooldown
 * shared by both swords stops repeat handling, sparks spawn at the midpoint, and both owning
 * players are knocked apart by equal impulses, with a light camera shake and a brief freeze.
 * Touching any other object with PlayerScript that is not the sword's parent kills that player
 * through HandleDeath, after a stronger shake and a longer freeze. Owning players are found
 * through the parent hierarchy.
 */
using UnityEngine;

public class SwordScript : MonoBehaviour
{
    [Header("Combat Settings")]
    public float knockbackForce = 0.5f;
    public float clashCooldown = 0.2f; // Minimum time between clash knockbacks

    [Header("Visual Effects")]
    public ParticleSystem sparkParticleSystem; // Assign in Inspector

    private float lastClashTime;

    private void OnTriggerEnter2D(Collider2D other)
    {
        Debug.Log("Sword collision detected with: " + other.name + ", Tag: " + other.tag);
        // The sword tag is checked first, so a clash never also counts as a body hit in the same
        // call.
        if (other.CompareTag("Sword"))
        {
            // Check clash cooldown
            if (Time.time - lastClashTime < clashCooldown)
                return;

            lastClashTime = Time.time;
            // The other sword gets the same event; starting its cooldown too handles the clash once.
            SwordScript otherSword = other.GetComponent<SwordScript>();
            if (otherSword != null)
                otherSword.lastClashTime = Time.time;

            // Get both players' PlayerScript
            PlayerScript thisPlayer = GetComponentInParent<PlayerScript>();
            // other is the opposing sword's collider, so its parent chain gives the opposing
            // player.
            PlayerScript otherPlayer = other.GetComponentInParent<PlayerScript>();

            if (thisPlayer != null && otherPlayer != null)
            {
                Debug.Log("Swords clashed!");
                SpawnSparkEffect(other);

                // Get Rigidbody2Ds
                Rigidbody2D thisRb = thisPlayer.GetComponent<Rigidbody2D>();
                Rigidbody2D otherRb = otherPlayer.GetComponent<Rigidbody2D>();

                if (thisRb != null && otherRb != null)
                {
                    // Calculate directions based on player positions
                    Vector2 thisDir = (thisPlayer.transform.position - otherPlayer.transform.position).normalized;
                    Vector2 otherDir = -thisDir;

                    // Apply knockback to both players
                    thisRb.AddForce(thisDir * knockbackForce, ForceMode2D.Impulse);
                    otherRb.AddForce(otherDir * knockbackForce, ForceMode2D.Impulse);

                    Debug.Log($"Applied knockback: {knockbackForce} in directions {thisDir} and {otherDir}");
                }

                // Camera shake and hit stop
                if (CameraShake.Instance != null)
                {
                    CameraShake.Instance.Shake(0.1f, 0.1f);
                }

                if (HitStop.Instance != null)
                {
                    HitStop.Instance.Freeze(0.05f);
                }
            }
        }
        else
        {
            PlayerScript hitPlayer = other.GetComponent<PlayerScript>();
            // Comparing against transform.parent stops a sword from killing its own player; the
            // sword is expected to have a parent.
            if (hitPlayer != null && hitPlayer.gameObject != transform.parent.gameObject)
            {
                Debug.Log("Sword hit Player " + hitPlayer.controlScheme);
                OnPlayerHitBySword(hitPlayer);
            }
        }
    }

    private void SpawnSparkEffect(Collider2D otherSword)
    {
        // Sparks appear halfway between the two sword transforms.
        Vector3 spawnPosition = (transform.position + otherSword.transform.position) * 0.5f;

        if (sparkParticleSystem != null)
        {
            // Create new instance for this clash
            ParticleSystem spark = Instantiate(sparkParticleSystem, spawnPosition, Quaternion.identity);

            // Play the effect
            spark.Play();

            // Auto-destroy after particles end
            float destroyTime = spark.main.duration + spark.main.startLifetime.constantMax;
            // The clone is removed after the emission duration plus the longest start lifetime,
            // for example 0.5 + 1 gives 1.5 seconds.
            Destroy(spark.gameObject, destroyTime);

            Debug.Log($"Spark effect spawned at {spawnPosition}");
        }
        else
        {
            Debug.LogWarning("Spark particle system not assigned to SwordScript!");
        }
    }

    private void OnPlayerHitBySword(PlayerScript player)
    {
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.Shake(0.25f, 0.2f);
        }

        if (HitStop.Instance != null)
        {
            HitStop.Instance.Freeze(0.3f);
        }

        // Sword kills pass false for killedByLaser, the same as leaving the boundary.
        player.HandleDeath(false);
    }
}
