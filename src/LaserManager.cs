/*
 * Runs an endless hazard cycle that is started once from Start. Each cycle picks a random fire
 * point and target point and flattens both to z = 0. It shows a warning sprite stretched between
 * them, then replaces it with a laser prefab whose GrowingLaser is given the same two points. It
 * then waits a random pause before repeating.
 */
using System.Collections;
using UnityEngine;

public class LaserManager : MonoBehaviour
{
    [Header("Setup")]
    public Transform[] firePoints;
    public Transform[] targetPoints;

    public GameObject warningPrefab;
    public GameObject laserPrefab;

    [Header("Timing")]
    public float warningDuration = 1.5f;
    public float laserDuration = 1f;
    public float minSpawnInterval = 4f;
    public float maxSpawnInterval = 8f;

    void Start()
    {
        StartCoroutine(LaserRoutine());
    }

    IEnumerator LaserRoutine()
    {
        while (true)
        {
            // Integer Random.Range excludes its upper bound, so each index falls in 0 to Length -
            // 1.
            int fireIndex = Random.Range(0, firePoints.Length);
            int targetIndex = Random.Range(0, targetPoints.Length);

            Vector3 fire = new Vector3(firePoints[fireIndex].position.x, firePoints[fireIndex].position.y, 0f);
            Vector3 target = new Vector3(targetPoints[targetIndex].position.x, targetPoints[targetIndex].position.y, 0f);

            // The warning sits at the midpoint, and the rotation and x-scale below lay it along
            // the fire-to-target segment.
            GameObject warning = Instantiate(warningPrefab, (fire + target) / 2f, Quaternion.identity);

            // Set Sorting Layer + Order so it's visible
            SpriteRenderer sr = warning.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                sr.sortingLayerName = "Hazards";
                sr.sortingOrder = 10;
            }

            Vector3 dir = target - fire;
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            warning.transform.rotation = Quaternion.Euler(0, 0, angle);
            // The x-scale equals the distance: points 3 and 4 apart give a magnitude of 5.
            warning.transform.localScale = new Vector3(dir.magnitude, 1, 1);

            yield return new WaitForSeconds(warningDuration);

            Destroy(warning);

            // The laser spawns at the origin, and Init receives the real endpoints.
            GameObject laser = Instantiate(laserPrefab, Vector3.zero, Quaternion.identity);
            GrowingLaser laserScript = laser.GetComponent<GrowingLaser>();
            if (laserScript != null)
                laserScript.Init(fire, target);
            else
                Debug.LogError("Laser prefab is missing GrowingLaser script!");

            yield return new WaitForSeconds(laserDuration);

            Destroy(laser);

            float wait = Random.Range(minSpawnInterval, maxSpawnInterval);
            yield return new WaitForSeconds(wait);
        }
    }
}
