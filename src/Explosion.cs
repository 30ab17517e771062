/*
 * Grows an explosion that kills any player whose collider it touches, until the round's survivors
 * are down to one. Start makes sure a trigger collider exists. Each frame, Update counts living
 * players, removes the explosion once one or none remain, and otherwise enlarges it uniformly up
 * to the maximum.
 */
using UnityEngine;

public class Explosion : MonoBehaviour
{
    [Header("Explosion Animation")]
    public float maxScale = 20f;
    public float expansionSpeed = 2f;
    
    private Vector3 initialScale;
    private float currentScale;
    private bool hasStarted = false;

    void Start()
    {
        initialScale = transform.localScale;
        // Reduces the prefab's scale to one number, so a (1,1,1) prefab starts at about 1.73 and
        // takes about 9.1 seconds at speed 2 to reach 20.
        currentScale = initialScale.magnitude;
        hasStarted = true;
        
        // Ensure the explosion has a trigger collider
        Collider2D col = GetComponent<Collider2D>();
        if (col != null)
        {
            col.isTrigger = true;
        }
        else
        {
            CircleCollider2D circleCol = gameObject.AddComponent<CircleCollider2D>();
            circleCol.isTrigger = true;
        }
    }

    void Update()
    {
        if (!hasStarted)
            return;
            
        int alivePlayers = CountAlivePlayers();
        if (alivePlayers <= 1)
        {
            Debug.Log("Game Over! Only " + alivePlayers + " player(s) remaining.");
            Destroy(gameObject); // Destroy self when only one player is left
            return;
        }
        
        // Expand the explosion
        currentScale += expansionSpeed * Time.deltaTime;
        currentScale = Mathf.Min(currentScale, maxScale);
        transform.localScale = Vector3.one * currentScale;
        
        // Debug to check if explosion is expanding
        if (currentScale >= maxScale && alivePlayers > 1)
        {
            Debug.LogWarning("Explosion reached maximum size but multiple players still alive!");
        }
    }

    int CountAlivePlayers()
    {
        PlayerScript[] allPlayers = FindObjectsOfType<PlayerScript>();
        int alive = 0;
        foreach (var p in allPlayers)
        {
            if (p.isAlive) alive++;
        }
        return alive;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        PlayerScript player = other.GetComponent<PlayerScript>();
        if (player != null)
        {
            // The collider scales with the transform, so growth brings new players into overlap,
            // and each entry counts as a non-laser death.
            player.HandleDeath(false);
        }
    }
}
