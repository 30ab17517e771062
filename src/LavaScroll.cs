/*
 * Scrolls the material's main texture sideways; the offset grows by scrollSpeed/10 per second, so
 * a speed of 1 shifts one tile every ten seconds.
 */
using UnityEngine;

public class LavaScroll : MonoBehaviour
{

    [Range(-1f, 1f)]
    public float scrollSpeed;
    private float offset;
    private Material mat;

    void Start()
    {
        mat = GetComponent<Renderer>().material;
    }

    void Update()
    {
        offset += (Time.deltaTime * scrollSpeed) / 10;
        mat.SetTextureOffset("_MainTex", new Vector2(offset, 0));
    }
}
