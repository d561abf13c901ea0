/*
 * Tests whether a point or an object lies inside a region of a camera's viewport. In viewport
 * space, x and y run from 0 at the left and bottom to 1 at the right and top, and z is the depth
 * in front of the camera. The margins trim that region; by default they exclude the left 30% of
 * the screen and 1% at each other edge.
 */
using UnityEngine;

public static class ScreenHelper
{
    public static bool IsObjectVisibleOnScreen(Vector3 objectPosition, Camera mainCamera,float leftMargin= .3f, float rightMargin= .01f, float topMargin= .01f, float bottomMargin= .01f)
    {
        if (mainCamera == null)
            return false;
        
        Vector3 viewportPosition = mainCamera.WorldToViewportPoint(objectPosition);

       
        // Example with the defaults: a point at x 0.25 fails, while one at x 0.5, y 0.5, z 10
        // passes. Because z must be positive, points behind the camera are rejected.
        return viewportPosition.x >= leftMargin && viewportPosition.x <= (1-rightMargin) &&
               viewportPosition.y >= bottomMargin && viewportPosition.y <= (1-topMargin) &&
               viewportPosition.z > 0;
    }
    
    public static bool IsObjectVisibleOnScreen(GameObject sceneObject, Camera mainCamera, 
        float leftMargin = 0.3f, float rightMargin = 0.01f, float topMargin = 0.01f, float bottomMargin = 0.01f)
    {
        if (mainCamera == null || sceneObject == null)
            return false;

        var renderer = sceneObject.GetComponentInChildren<Renderer>();
        if (renderer == null)
            return false;

        Bounds bounds = renderer.bounds;
        Vector3 extents = bounds.extents;

        // These are the eight corners of the first renderer's world-space bounding box; a single
        // corner inside the region is enough to count as visible.
        Vector3[] pointsToCheck = {
            bounds.center + new Vector3(-extents.x, -extents.y, -extents.z),
            bounds.center + new Vector3(-extents.x, -extents.y, extents.z),
            bounds.center + new Vector3(-extents.x, extents.y, -extents.z),
            bounds.center + new Vector3(-extents.x, extents.y, extents.z),
            bounds.center + new Vector3(extents.x, -extents.y, -extents.z),
            bounds.center + new Vector3(extents.x, -extents.y, extents.z),
            bounds.center + new Vector3(extents.x, extents.y, -extents.z),
            bounds.center + new Vector3(extents.x, extents.y, extents.z)
        };

        foreach (Vector3 point in pointsToCheck)
        {
            Vector3 viewportPoint = mainCamera.WorldToViewportPoint(point);
            if (viewportPoint.z > 0 && 
                viewportPoint.x >= leftMargin && viewportPoint.x <= (1 - rightMargin) &&
                viewportPoint.y >= bottomMargin && viewportPoint.y <= (1 - topMargin))
            {
                return true;
            }
        }

        return false;
    }
}
