using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public static class MathHelper
{
    /// <summary>
    /// Projects p onto segment a-b in flat longitude and latitude degrees. Example: a(0,0),
    /// b(10,0), p(5,3) gives (5,0); a p beyond b gives b.
    /// </summary>
    public static LatLng ProjectPointOnSegment(LatLng p, LatLng a, LatLng b)
    {
        // Calculate the vectors
        double2 ap = new double2(p.Longitude - a.Longitude, p.Latitude - a.Latitude);
        double2 ab = new double2(b.Longitude - a.Longitude, b.Latitude - a.Latitude);

        // Calculate the magnitude of AB (squared)
        double ab2 = math.dot(ab, ab);

        // Project AP onto AB: t = dot(AP, AB) / |AB|^2
        double t = math.dot(ap, ab) / ab2;

        // Clamp t to ensure the result stays within the segment [0, 1]
        t = math.clamp(t, 0, 1);

        // Calculate the intersection point (using the parameter t)
        double intersectionX = a.Longitude + t * (b.Longitude - a.Longitude);
        double intersectionY = a.Latitude + t * (b.Latitude - a.Latitude);

        // Return the intersection point as LatLng
        return new LatLng(intersectionY, intersectionX,null);
    }
    
    /// <summary>
    /// Returns the first nearest point and its index; an empty list gives the origin and index -1.
    /// </summary>
    public static (double3, int) FindClosestPoint(double3 targetPoint, List<double3> positions)
    {
        double minDistance = double.MaxValue;
        int closestIndex = -1;
        double3 closestPoint= new(0,0,0);
        // Iterate through the list of points to find the closest one
        for (int i = 0;  i< positions.Count; i++)
        {
            double distance = math.distance(positions[i], targetPoint);
            if (distance < minDistance)
            {
                minDistance = distance;
                closestPoint = positions[i];
                closestIndex = i;
            }
        }

        return (closestPoint, closestIndex);
    }
    
    public static (Vector3, int) FindClosestPoint(Vector3 targetPoint, List<Vector3> positions)
    {
        float minDistance = float.MaxValue;
        int closestIndex = -1;
        Vector3 closestPoint = Vector3.zero;

        // Iterate through the list of points to find the closest one
        for (int i = 0; i < positions.Count; i++)
        {
            float distance = Vector3.Distance(positions[i], targetPoint);
            if (distance < minDistance)
            {
                minDistance = distance;
                closestPoint = positions[i];
                closestIndex = i;
            }
        }

        return (closestPoint, closestIndex);
    }

    /// <summary>
    /// Estimates the seconds needed to reach targetPos from the first anchor, using the speed along
    /// at most the first 51 anchors. Example: 51 anchors one unit apart with Time 10 gives speed 5,
    /// so a target 20 away takes 4.
    /// </summary>
    public static float CalculateScreenTime(List<Vector3> anchors, List<ZigZagData> datas, Vector3 targetPos)
    {
        var startPos = anchors[0];
      int min = 0;
        
        // Counts segments: 51 anchors give 50, and one anchor gives 0, which makes the speed zero.
        var size = Math.Min(51, anchors.Count)-1;
        var time = datas[0].Time;
        float distance = 0;
        for (int i = min; i < size; i++)
        {
            distance += Vector3.Distance(anchors[i], anchors[i + 1]) ;
        }

        return CalculateTimeToReachTarget(distance / time, startPos, targetPos);
    }

    private static float CalculateTimeToReachTarget(float cameraSpeed, Vector3 startPos, Vector3 targetPos)
    {
        return math.distance(startPos, targetPos) / cameraSpeed;
    }
}
