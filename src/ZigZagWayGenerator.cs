/*
 * Prepares zigzag path data from positions and a clip duration. A middle point is inserted on
 * every segment but the last, each entry gets a time from spreading the duration by distance, and
 * each real turn gets a signed horizontal angle. Later passes flag alternating turns and fill
 * Alpha0 and Alpha1 from neighbouring entries. The instance keeps anchors and ZigZagDatas from the
 * last call, and SetTime works on those.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ZigZagWayGenerator
{
    public List<ZigZagData> ZigZagDatas;

    private int angleOffset = 1;
    float accumulatedTime = 0;
    /// <summary>
    /// Length of the path of the current GetZigZagData call; reset at the start of each call.
    /// </summary>
    float totalDistance = 0;
    /// <summary>
    /// Starts empty, so SetTime before any GetZigZagData has no segments and changes nothing.
    /// </summary>
    List<Vector3> anchors = new List<Vector3>();

    public List<ZigZagData> GetZigZagData(List<Vector3> positions, float clipTime)
    {
        ZigZagDatas = new List<ZigZagData>();
        anchors = new List<Vector3>(positions);
        var middlePoints = new List<Vector3>();
        totalDistance = 0;
        // Measured on the original positions; inserted middle points lie on their segments, so the
        // length stays the same.
        for (int i = 0; i < anchors.Count - 1; i++)
        {
            totalDistance += Vector3.Distance(anchors[i], anchors[i + 1]);
        }

        for (int i = 0; i < anchors.Count - 2; i++)
        {
            Vector3 p0 = anchors[i];
            Vector3 p1 = anchors[i + 1];
            Vector3 p2 = anchors[i + 2];

            Vector3 d1 = Vector3.Normalize(p1 - p0);
            Vector3 d2 = Vector3.Normalize(p2 - p1);

            float angle = CalculateAngle(d1, d2);
            float normalizedAngle = NormalizeAngle(angle, 0, 180);

            // normalizedAngle is 1 for a straight run, giving p1, and 0.5 for a right-angle turn,
            // giving the midpoint of p0 to p1.
            Vector3 middlePoint = Vector3.Lerp(p0, p1, normalizedAngle);

            // With bias fixed at -0.5 only the last branch runs, pulling the point halfway back to
            // p0: a right-angle turn lands a quarter of the way from p0 to p1.
            float bias = -0.5f;
            if (bias > 0)
                middlePoint = Vector3.Lerp(middlePoint, p1, bias);
            else if (bias < 0)
                middlePoint = Vector3.Lerp(middlePoint, p0, -bias);
            middlePoints.Add(middlePoint);
        }
        for (int i = 0; i < middlePoints.Count; i++)
        {
            // Each insert shifts later anchors, so i*2+1 puts middle i after original anchor i: A
            // B C D becomes A m0 B m1 C D.
            anchors.Insert(i * 2 + 1, middlePoints[i]);
        }
        for (int i = 0; i < anchors.Count; i++)
        {
            ZigZagData data = new(anchors[i], Quaternion.identity, 0, 0, 0, 0, false);
            ZigZagDatas.Add(data);
        }
        // Runs before the angle passes because SetTime rebuilds each entry, and the angle fields
        // are still zero here.
        SetTime(clipTime);

        // Only interior points get an angle; the ends keep 0, and middle points on straight
        // segments come out as 0 too.
        for (int i = 1; i < anchors.Count; i++)
        {
            Vector3 previousPoint = anchors[i - 1];
            Vector3 currentPoint = anchors[i];
            Vector3 directionToCurrentPoint = Vector3.Normalize(currentPoint - previousPoint);

            float angleXZ = 0;
            if (i < anchors.Count - 1)
            {
                Vector3 nextPoint = anchors[i + 1];
                Vector3 directionToNextPoint = Vector3.Normalize(nextPoint - currentPoint);
                angleXZ = CalculateXZAngle(directionToCurrentPoint, directionToNextPoint);

                ZigZagData data = ZigZagDatas[i];
                data.AngleXZ = angleXZ;
                ZigZagDatas[i] = data;
            }
        }



        // Keeps nonzero turns with their indices, so middle points do not break a run of turns.
        var filteredData = ZigZagDatas
      .Select((data, index) => new { Data = data, Index = index })
      .Where(x => x.Data.AngleXZ != 0)
      .ToList();

        // The first of three consecutive turns is flagged when their signs alternate, such as +30,
        // -20, +15; the last two turns are never flagged here.
        for (int i = 0; i < filteredData.Count - 2; i++)
        {
            float angle0 = filteredData[i].Data.AngleXZ;
            float angle1 = filteredData[i + 1].Data.AngleXZ;
            float angle2 = filteredData[i + 2].Data.AngleXZ;

            int index = filteredData[i].Index;
            ZigZagData data = ZigZagDatas[index];

            if ((angle0 > 0 && angle1 < 0 && angle2 > 0) || (angle0 < 0 && angle1 > 0 && angle2 < 0))
            {
                data.IsNextTurnSame = true;
            }
            ZigZagDatas[index] = data;
        }

        // A zero-angle entry, such as a middle point, takes the next entry's turn as Alpha1.
        for (int i = 0; i < anchors.Count - 2; i++)
        {
            ZigZagData data = ZigZagDatas[i];
            float currentAngle = data.AngleXZ;
            float nextAngle = ZigZagDatas[i + 1].AngleXZ;
            if (currentAngle == 0)
            {
                data.Alpha1 = nextAngle;
            }
            ZigZagDatas[i] = data;
        }


        // Ascending order matters: each step reads ZigZagDatas[i - 1] as already updated.
        for (int i = 1; i < anchors.Count - 2; i++)
        {
            ZigZagData data = ZigZagDatas[i];
            float currentAngle = ZigZagDatas[i].AngleXZ;
            bool nextNextIsSameTurn = ZigZagDatas[i + 1].IsNextTurnSame;
            if (currentAngle != 0)
            {
                if (ZigZagDatas[i].IsNextTurnSame)
                {
                    float angleAfterNext = ZigZagDatas[i + 2].AngleXZ;
                    // Alpha0 and Alpha1 become plus or minus angleOffset, following the sign of
                    // the entry two ahead.
                    if (angleAfterNext > 0)
                    {
                        data.Alpha0 = angleOffset;
                        data.Alpha1 = angleOffset;
                    }
                    if (angleAfterNext < 0)
                    {
                        data.Alpha0 = -angleOffset;
                        data.Alpha1 = -angleOffset;
                    }
                }
            }
            else // calculate alpha0
            {
                if (nextNextIsSameTurn)
                {
                    data.Alpha0 = ZigZagDatas[i - 1].Alpha1;
                    float nextAngle = ZigZagDatas[i + 1].AngleXZ;

                    // Alpha1 holds the next turn from the pass above and moves by angleOffset
                    // against its sign, so 30 becomes 29.
                    if(nextAngle > 0)
                    {
                        data.Alpha1 -= angleOffset;
                    }
                    if(nextAngle < 0)
                    {
                        data.Alpha1 += angleOffset;
                    }                  
                }
                else
                {
                    if (ZigZagDatas[i - 1].Alpha0 != 0)
                    {
                        if (ZigZagDatas[i - 1].IsNextTurnSame)
                        {
                            data.Alpha0 = ZigZagDatas[i - 1].Alpha0;
                            data.Alpha1 -= ZigZagDatas[i - 1].Alpha0;
                        }
                        else
                        {
                            data.Alpha0 = ZigZagDatas[i - 1].Alpha0;
                        }
                    }
                }
            }

            // From index 3 on, a turn whose entry two back is flagged and still lacks Alpha0 takes
            // the negated Alpha0 of the entry before it.
            if (currentAngle != 0 && i > 2)
            {
                if (ZigZagDatas[i - 2].IsNextTurnSame && data.Alpha0 == 0)
                {
                    data.Alpha0 = -ZigZagDatas[i - 1].Alpha0;
                    data.Alpha1 -= ZigZagDatas[i - 1].Alpha0;
                }
            }
            ZigZagDatas[i] = data;
        }

        return ZigZagDatas;
    }

    private float NormalizeAngle(float angle, float min, float max)
    {
        return (max - angle) / (max - min);
    }

    private float CalculateAngle(Vector3 d1, Vector3 d2)
    {
        return Vector3.Angle(d1, d2);
    }
    /// <summary>
    /// Signed turn between two directions flattened onto XZ; the sign comes from the cross
    /// product's y, so turning from +z to +x gives +90. Under 0.1 degrees counts as 0.
    /// </summary>
    private float CalculateXZAngle(Vector3 AA, Vector3 BB)
    {
        Vector3 A = new Vector3(AA.x, 0, AA.z);
        Vector3 B = new Vector3(BB.x, 0, BB.z);
        A.Normalize();
        B.Normalize();

        float angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(A, B), -1f, 1f)) * Mathf.Rad2Deg;

        Vector3 cross = Vector3.Cross(A, B);
        if (cross.y < 0) angle = -angle;

        if (Mathf.Abs(angle) < 0.1f) angle = 0f;

        if (float.IsNaN(angle))
        {
            Debug.LogWarning("Calculated angle is NaN, setting to 0");
            angle = 0f;
        }

        return angle;
    }

    /// <summary>
    /// Entry i gets the time at which anchor i+1 is reached. Segments of 3 and 1 with totalTime 8
    /// give 6 and 8; the last entry keeps its time.
    /// </summary>
    public void SetTime(float totalTime)
    {
        accumulatedTime = 0;

        for (int i = 0; i < anchors.Count - 1; i++)
        {
            Vector3 currentPoint = anchors[i];
            Vector3 nextPoint = anchors[i + 1];
            float distance = Vector3.Distance(currentPoint, nextPoint);
            float distanceRatio = distance / totalDistance;
            float allocatedTime = distanceRatio * totalTime;

            accumulatedTime += allocatedTime;

            ZigZagData data =
                new ZigZagData(ZigZagDatas[i].Position, ZigZagDatas[i].Rotation, accumulatedTime,
                ZigZagDatas[i].Alpha1, ZigZagDatas[i].Alpha0, ZigZagDatas[i].AngleXZ, ZigZagDatas[i].IsNextTurnSame);
            ZigZagDatas[i] = data;
        }
    }

}
