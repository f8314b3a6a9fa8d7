/*
 * Draws evenly spaced divider sprites along a bar of barWidth local units, as children of this
 * transform. GenerateSteps first destroys the dividers from the previous call, then creates one
 * sprite object per inner step boundary, using the configured sprite, scale, layer and sorting
 * settings.
 */
using UnityEngine;

public class ProgressBarSteps : MonoBehaviour
{
    [SerializeField]
    private Sprite sprite;
    [SerializeField]
    private float barWidth = 100f;
    [SerializeField]
    private Vector3 spriteScale = Vector3.one;

    [SerializeField]
    private string sortingLayerName = "Default";
    [SerializeField]
    private int sortingLayerOrder = 0;

    private GameObject[] stepObjects;

    public void GenerateSteps(int steps)
    {
        DestroySteps();

        stepObjects = new GameObject[steps];

        // Dividers go only at the inner boundaries: barWidth 100 and steps 4 give stepSize 25 and
        // dividers at x = 25, 50 and 75, while the last array slot stays empty.
        float stepSize = barWidth / steps;

        for (int i = 0; i < steps - 1; i++)
        {
            float localX = stepSize * (i + 1);
            stepObjects[i] = GenerateStepObject(i, localX);
        }
    }

    private void DestroySteps()
    {
        if (stepObjects != null)
        {
            for (int i = 0; i < stepObjects.Length; i++)
            {
                Destroy(stepObjects[i]);
            }

            stepObjects = null;
        }
    }

    private GameObject GenerateStepObject(int index, float offsetX)
    {
        GameObject go = new GameObject("step" + index);
        go.transform.parent = transform;
        go.transform.localScale = spriteScale;
        go.transform.localPosition = new Vector3(offsetX, 0f, 0f);
        go.layer = this.gameObject.layer;

        SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = sprite;
        sr.sortingLayerName = sortingLayerName;
        sr.sortingOrder = sortingLayerOrder;

        return go;
    }
}
