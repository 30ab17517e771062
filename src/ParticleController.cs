/*
 * Plays the dust particles while the rigidbody's speed exceeds occurAfterVelocity plus a 0.1
 * margin, restarting Play at most once per dustFormationPeriod, and stops them once speed drops
 * back.
 */
using UnityEngine;

public class ParticleController : MonoBehaviour
{
    [SerializeField] private ParticleSystem movementParticle;
    
    [Range(0, 10)]
    [SerializeField] private int occurAfterVelocity = 2;
    
    [Range(0, 0.2f)]
    [SerializeField] private float dustFormationPeriod;

    private float counter = 0;
    
    [SerializeField] private Rigidbody2D rb;

    void Update()
    {
       counter += Time.deltaTime;

        // With the default of 2, speed must exceed 2.1.
        if (rb.velocity.magnitude > occurAfterVelocity + 0.1f)
        {
            if (counter > dustFormationPeriod)
            {
                movementParticle.Play();
                counter = 0;
            }
        }
        else
        {
            if (movementParticle.isPlaying)
            {
                movementParticle.Stop();
            }
        }
    }
}
