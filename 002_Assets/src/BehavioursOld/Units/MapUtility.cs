/*
 * Tests whether a sphere dips into water by casting a ray down onto Water-layer colliders and
 * comparing the hit height with the sphere's bottom.
 */
using UnityEngine;

public static class MapUtility
{
    const string WaterLayerName = "Water";
    const float WaterSearchHeight = 1000f;

    public static bool IsUnderWater(Vector3 position, float radius)
    {
        float waterHeight;
        return IsUnderWater(position, radius, out waterHeight);
    }

    public static bool IsUnderWater(Vector3 position, float radius, out float waterHeight)
    {
        waterHeight = 0f;

        int waterLayer = LayerMask.NameToLayer(WaterLayerName);
        if (waterLayer < 0)
            return false;

        // find the water surface above or below the position
        RaycastHit hit;
        // The ray starts 1000 above the position and runs 2000 down, covering surfaces up to 1000
        // above or below it.
        Vector3 origin = new Vector3(position.x, position.y + WaterSearchHeight, position.z);
        if (!Physics.Raycast(origin, Vector3.down, out hit, WaterSearchHeight * 2f, 1 << waterLayer))
            return false;

        waterHeight = hit.point.y;

        // Example: y 2 and radius 0.5 with water at 1.8 gives 1.5 <= 1.8, so true.
        return position.y - radius <= waterHeight;
    }
}
