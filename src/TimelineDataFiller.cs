/*
 * Turns paths into lists of camera samples, one per 0.001 seconds of playback, each pairing a
 * position with a rotation. GetPtpData and GetTrackFollowingData both read positions in blocks of
 * pointsPerSegment per entry of datas and move along each block by a distance taken from eased
 * time. GetPtpData keeps the camera facing the world origin. GetTrackFollowingData carries the
 * starting orientation along relative to each sample's local ENU frame and adds opening and
 * closing turns. GetCirclingData, which needs no instance, flies an arc around one focus point
 * while looking at it.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Mathematics;
using Esri.GameEngine.View;
using Esri.ArcGISMapsSDK.Components;
using Esri.HPFramework;

public class TimelineDataFiller : MonoBehaviour
{
    public quaternion testq;
    public double3 testp;
    [SerializeField] private BreadcrumbCreator _breadcrumbCreator;
    [SerializeField] private ArcGISMapComponent _mapComponent;
    [SerializeField] private MapMover _mapMover;

    /// <summary>
    /// Stride between segment starts: segment i starts at position i*51 and ends on the next
    /// segment's start, so consecutive segments share a point.
    /// </summary>
    private int pointsPerSegment = 51;

    public List<AcgGisCameraData> GetPtpData(List<double3> positions, List<BezierData> datas, bool reverse)
    {
        List<AcgGisCameraData> cameraData = new List<AcgGisCameraData>();

        // Stays 0 up to the search below, so with all Times zero or positive the search lands on
        // the first entry with a positive Time and starts it at time 0; if none is found, it
        // starts at entry 0.
        float totalTime = 0f;

        float remainingTime = totalTime;
        int currentSegmentIndex = 0;
        float timeInCurrentSegment = 0f;

        for (int i = 0; i < datas.Count; i++)
        {
            if (remainingTime < datas[i].Time)
            {
                currentSegmentIndex = i;
                timeInCurrentSegment = remainingTime;
                break;
            }
            else
            {
                remainingTime -= datas[i].Time;
            }
        }

        float deltaTime = 0.001f;

        // List.Reverse works in place, so the caller's lists come back reversed; the segment
        // search above ran on the original order.
        if (reverse)
        {
            positions.Reverse();
            datas.Reverse();
        }

        // A start sample is added ahead of the segments; its rotation faces along -position,
        // toward the world origin, with math.up() as the up hint.
        if (totalTime == 0 && positions.Count > 0 && IsPositionValid(positions[0]))
        {
            double3 startPosition = positions[0];
            quaternion startRotation = quaternion.LookRotation((float3)math.normalize(-startPosition), math.up());
            cameraData.Add(new AcgGisCameraData(startPosition, startRotation));
        }

        for (int i = currentSegmentIndex; i < datas.Count; i++)
        {
            float currentSegmentTime = datas[i].Time;
            float elapsedTime = timeInCurrentSegment;

            // endIndex is inclusive and capped at the last position, so a short final block still
            // ends on the last point.
            int startIndex = i * pointsPerSegment;
            int endIndex = math.min(startIndex + pointsPerSegment, positions.Count - 1);

            if (startIndex >= positions.Count)
                break;

            if (endIndex < startIndex || endIndex >= positions.Count)
                continue;

            // A block whose first and last points are equal is treated as a hold: the same sample
            // repeats about Time/0.001 times, for example about 1500 for 1.5 seconds. This also
            // covers a block capped to a single final point.
            if (math.all(positions[startIndex] == positions[endIndex]))
            {
                double3 constantPosition = positions[startIndex];

                if (IsPositionValid(constantPosition))
                {
                    quaternion lookRotation = quaternion.LookRotation((float3)math.normalize(-constantPosition), math.up());

                    float segmentDuration = currentSegmentTime;
                    float elapsedTimeInSegment = 0f;

                    while (elapsedTimeInSegment < segmentDuration)
                    {
                        cameraData.Add(new AcgGisCameraData(constantPosition, lookRotation));
                        elapsedTimeInSegment += deltaTime;
                    }
                }

                timeInCurrentSegment = 0f;
                continue;
            }

            float totalSegmentDistance = 0f;

            // Path length of the block, summed piece by piece, used to turn eased time into a
            // distance.
            for (int j = startIndex; j < endIndex; j++)
            {
                totalSegmentDistance += (float)math.distance(positions[j], positions[j + 1]);
            }

            while (elapsedTime < currentSegmentTime)
            {
                elapsedTime += deltaTime;
                totalTime += deltaTime;

                float t = elapsedTime / currentSegmentTime;
                // Time is eased by a quarter sine and then SmoothStep: at t = 0.5 the sine gives
                // 0.707 and SmoothStep gives about 0.793, so half the time covers about 79% of the
                // distance.
                t = Mathf.SmoothStep(0f, 1f, Mathf.Sin(t * Mathf.PI * 0.5f));

                float distanceAtCurrentTime = t * totalSegmentDistance;

                float accumulatedDistance = 0f;
                for (int j = startIndex; j < endIndex; j++)
                {
                    if (j >= positions.Count - 1)
                        break; // Avoid indexing out of range

                    double3 posA = positions[j];
                    double3 posB = positions[j + 1];
                    float segmentLength = (float)math.distance(posA, posB);

                    // Finds the piece that holds the target distance and interpolates within it; a
                    // sample that comes out NaN or infinite is dropped, not replaced.
                    if (accumulatedDistance + segmentLength >= distanceAtCurrentTime)
                    {
                        float localT = (distanceAtCurrentTime - accumulatedDistance) / segmentLength;

                        double3 currentPosition = math.lerp(posA, posB, localT);

                        if (!IsPositionValid(currentPosition))
                            break;

                        quaternion currentRotation = quaternion.LookRotation((float3)math.normalize(-currentPosition), math.up());

                        cameraData.Add(new AcgGisCameraData(currentPosition, currentRotation));
                        break;
                    }

                    accumulatedDistance += segmentLength;
                }
            }

            // The block's end point is added after the timed samples, so each block ends exactly
            // on its last point.
            double3 lastPosition = positions[endIndex];

            if (IsPositionValid(lastPosition))
            {
                quaternion lastRotation = quaternion.LookRotation((float3)math.normalize(-lastPosition), math.up());
                cameraData.Add(new AcgGisCameraData(lastPosition, lastRotation));
            }

            timeInCurrentSegment = 0f;
        }
        return cameraData;
    }

    public List<AcgGisCameraData> GetTrackFollowingData(List<double3> anchors, List<BezierData> datas, bool withUvertureAndFinal,
                                                             double3 initialPosition, quaternion initialRotation, double3 targetPoint,
                                                             float sectionWaitTime, float sideFlyOffset)

    {
        int numSegments = datas.Count;
        if (numSegments == 0) return new List<AcgGisCameraData>();
        float deltaTime = 0.001f;

        var cameraData = new List<AcgGisCameraData>(numSegments * pointsPerSegment + Mathf.CeilToInt(sectionWaitTime / deltaTime));

        // Expresses the starting rotation relative to the ENU frame at the start position;
        // multiplying it back onto each sample's ENU frame keeps the same attitude relative to the
        // local frame as the camera moves.
        quaternion relativeRotation = math.mul(math.inverse(HPMath.GetRotation(_mapComponent.View.GetENUReference(initialPosition))), initialRotation);
        quaternion finalRotation = initialRotation;

        for (int segmentIndex = 0; segmentIndex < numSegments; segmentIndex++)
        {
            int startIndex = segmentIndex * pointsPerSegment;
            int endIndex = math.min(startIndex + pointsPerSegment, anchors.Count - 1);
            // Time here is cumulative: entry times 2 and 5 give segment durations of 2 and 3
            // seconds.
            float segmentDuration = datas[segmentIndex].Time - (segmentIndex > 0 ? datas[segmentIndex - 1].Time : 0f);

            float totalSegmentLength = 0f;
            // One length per piece between consecutive anchors of this block, cached for the
            // sampling loop below.
            float[] segmentLengths = new float[endIndex - startIndex];

            for (int j = startIndex; j < endIndex; j++)
            {
                float segmentLength = (float)math.distance(anchors[j], anchors[j + 1]);
                segmentLengths[j - startIndex] = segmentLength;
                totalSegmentLength += segmentLength;
            }

            float pitchFinal = 0f;
            float yawFinal = 0f;
            // The opening and closing angle grows with the camera height offset and with the side
            // offset; see GetUvertureAngle.
            float uvertutureAngle = GetUvertureAngle(sideFlyOffset);

            if (withUvertureAndFinal)
            {
                float otgonalAngle = math.abs(sideFlyOffset);
                float sign = Mathf.Sign(sideFlyOffset);

                float yawCoeff;
                // yawCoeff rises from 0.5 at offset 0 to 0.65 at 90 degrees, then to 0.95 at 180;
                // for example, offset 90 gives 0.65 and an opening yaw of 58.5.
                if (otgonalAngle <= 90f)
                {
                    yawCoeff = 0.5f + math.pow(otgonalAngle / 90f, 0.7f) * 0.15f;
                }
                else
                {
                    yawCoeff = 0.65f + math.pow((otgonalAngle - 90f) / 90f, 2.5f) * 0.30f;
                }

                // Only the first and last segments get pitch and yaw targets. With a single
                // segment, index 0 takes the opening values, while the ease-out below still
                // applies because it is also the last segment.
                if (segmentIndex == 0)
                {
                    yawFinal = otgonalAngle * yawCoeff * sign;
                    pitchFinal = -uvertutureAngle + (-uvertutureAngle * yawCoeff / 3f);
                }
                else if (segmentIndex == numSegments - 1)
                {
                    // The closing yaw turns the other way at 0.8 of the opening size, for example
                    // -46.8 for offset 90, and the closing pitch has the opposite sign of the
                    // opening pitch.
                    yawFinal = -1 * otgonalAngle * yawCoeff * sign * 0.8f;
                    pitchFinal = uvertutureAngle + uvertutureAngle * yawCoeff / 3f;
                }
            }

            // Middle segments roll from 0 up to this angle, in degrees, over their duration.
            float initialRoll = datas[segmentIndex].Alpha1;

            // Sampling includes elapsedTime equal to the duration, so a zero-length segment still
            // yields one sample.
            for (float elapsedTime = 0f; elapsedTime <= segmentDuration; elapsedTime += deltaTime)
            {
                // A segment of no duration, such as one between two equal track points, is at its end.
                float t = segmentDuration > 0 ? Mathf.Clamp01(elapsedTime / segmentDuration) : 1f;

                // On the closing segment t is eased out as 1-(1-t)^2, so t 0.5 becomes 0.75; the
                // last sample of the segment keeps its plain t.
                if (segmentIndex == numSegments - 1 && withUvertureAndFinal && elapsedTime + deltaTime < segmentDuration)
                {
                    t = 1 - Mathf.Pow(1 - t, 2);
                }

                float distanceAlongSegment = t * totalSegmentLength;
                float accumulatedLen = 0f;
                // A zero-length step gives its start point; if no step is found, the position stays
                // at the segment's start point.
                double3 currentWorldPos = initialPosition;

                for (int j = startIndex; j < endIndex; j++)
                {
                    float currentSegmentLength = segmentLengths[j - startIndex];

                    if (accumulatedLen + currentSegmentLength >= distanceAlongSegment)
                    {
                        float segmentT = currentSegmentLength > 0 ? (distanceAlongSegment - accumulatedLen) / currentSegmentLength : 0f;
                        currentWorldPos = math.lerp(anchors[j], anchors[j + 1], segmentT);
                        break;
                    }
                    accumulatedLen += currentSegmentLength;
                }

                // Orientation is rebuilt from the local ENU frame at each sample, so it turns with
                // that frame along the path.
                var currentENURef = _mapComponent.View.GetENUReference(currentWorldPos);
                quaternion enuRotation = math.mul(HPMath.GetRotation(currentENURef), relativeRotation);

                if (segmentIndex == 0 || segmentIndex == numSegments - 1)
                {
                    // Pitch and yaw grow linearly in t from 0 to their targets; pitch turns about
                    // the camera's current right axis, then yaw turns about the normalized c1
                    // column of the ENU reference.
                    float currentPitch = Mathf.Lerp(0f, pitchFinal, t);
                    float currentYaw = Mathf.Lerp(0f, yawFinal, t);

                    float3 localRight = math.mul(enuRotation, math.right());
                    quaternion pitchRotation = quaternion.AxisAngle(localRight, math.radians(currentPitch));
                    enuRotation = math.mul(pitchRotation, enuRotation);

                    float3 localUp = math.normalize((float3)new double3(currentENURef.c1.x, currentENURef.c1.y, currentENURef.c1.z));

                    quaternion yawRotation = quaternion.AxisAngle(localUp, math.radians(currentYaw));
                    enuRotation = math.mul(yawRotation, enuRotation);
                }
                else
                {
                    float currentRoll = Mathf.Lerp(0f, initialRoll, t);

                    // Roll turns about the same c1 axis that yaw uses above.
                    float3 localUp = math.normalize((float3)new double3(currentENURef.c1.x, currentENURef.c1.y, currentENURef.c1.z));
                    quaternion rollRotation = quaternion.AxisAngle(localUp, math.radians(currentRoll));

                    enuRotation = math.mul(rollRotation, enuRotation);
                }

                finalRotation = enuRotation;

                cameraData.Add(new AcgGisCameraData(currentWorldPos, enuRotation));
            }

            // The next segment starts from this segment's last sample and re-bases
            // relativeRotation on it, so turns made here carry over.
            initialPosition = cameraData[cameraData.Count - 1].Position;
            initialRotation = finalRotation;
            relativeRotation = math.mul(math.inverse(HPMath.GetRotation(_mapComponent.View.GetENUReference(initialPosition))), initialRotation);
        }

        if (numSegments > 0)
        {
            double3 lastPosition = cameraData[cameraData.Count - 1].Position;
            quaternion lastRotation = cameraData[cameraData.Count - 1].Rotation;

            // Holds the last frame for sectionWaitTime, one sample per millisecond.
            for (float elapsedTime = 0f; elapsedTime <= sectionWaitTime; elapsedTime += deltaTime)
            {
                cameraData.Add(new AcgGisCameraData(lastPosition, lastRotation));
            }
        }

        return cameraData;
    }


    /// <summary>
    /// Samples an arc around the first position only, at 0.001-second steps for clipTime seconds;
    /// for example, 10 seconds gives about 10000 samples plus a closing one.
    /// </summary>
    public static List<AcgGisCameraData> GetCirclingData(List<double3> originalPositions, float clipTime, float sideTilt, float startAngle,
                                                                float flightAngle, float altitude, float radius, bool reverse, bool smoothStep)

    {
        if (originalPositions == null || originalPositions.Count == 0)
            return new List<AcgGisCameraData>();

        double3 focusPoint = originalPositions[0];
        List<Vector3> arcPoints = CircleCurveGenerator.GenerateArcPoints(ArcGISHelper.ConvertingDouble3ToVector3(focusPoint), radius, startAngle, flightAngle, altitude, reverse);

        // Fewer than two arc points leave nothing to move along, so an empty list is returned.
        if (arcPoints == null || arcPoints.Count < 2)
            return new List<AcgGisCameraData>();

        float arcLength = 0f;
        for (int i = 0; i < arcPoints.Count - 1; i++)
        {
            arcLength += Vector3.Distance(arcPoints[i], arcPoints[i + 1]);
        }

        float deltaTime = 0.001f;
        var cameraTransforms = new List<AcgGisCameraData>(Mathf.CeilToInt(clipTime / deltaTime));

        // The loop stops before reaching clipTime, so the arc end is appended separately after it.
        for (float elapsedTime = 0f; elapsedTime < clipTime; elapsedTime += deltaTime)
        {
            float t = Mathf.Clamp01(elapsedTime / clipTime);

            if (smoothStep)
            {
                // Optional easing; without it the camera moves at constant speed along the arc.
                t = Mathf.SmoothStep(0f, 1f, t);
            }

            float distanceAlongArc = t * arcLength;
            float accumulatedDistance = 0f;

            // Find segment for this distance
            for (int i = 0; i < arcPoints.Count - 1; i++)
            {
                Vector3 posA = arcPoints[i];
                Vector3 posB = arcPoints[i + 1];
                float segmentLength = Vector3.Distance(posA, posB);

                if (accumulatedDistance + segmentLength >= distanceAlongArc)
                {
                    float localT = (distanceAlongArc - accumulatedDistance) / segmentLength;

                    double3 position = ArcGISHelper.ConvertingVector3ToDouble3(Vector3.Lerp(posA, posB, localT));

                    quaternion rotation = GetLookRotation(position, focusPoint, sideTilt);

                    cameraTransforms.Add(new AcgGisCameraData(position, rotation));
                    break;
                }

                accumulatedDistance += segmentLength;
            }
        }

        double3 finalPosition = ArcGISHelper.ConvertingVector3ToDouble3(arcPoints[arcPoints.Count - 1]);

        quaternion finalRotation = GetLookRotation(finalPosition, focusPoint, sideTilt);

        cameraTransforms.Add(new AcgGisCameraData(finalPosition, finalRotation));

        return cameraTransforms;
    }

    private static quaternion GetLookRotation(double3 position, double3 focusPoint, float sideTilt)
    {
        // Looks from the position toward the focus, with the up hint pointing from the origin
        // through the position.
        double3 lookDirection = math.normalize(focusPoint - position);
        double3 up = math.normalize(position);

        quaternion lookRot = quaternion.LookRotation((float3)lookDirection, (float3)up);

        // Only an X angle is given, so this is a pure tilt; multiplying on the right applies it in
        // the look rotation's own frame, about the camera's right axis.
        quaternion sideTiltRotation = quaternion.Euler(math.radians(sideTilt), 0f, 0f, math.RotationOrder.ZXY);

        return math.mul(lookRot, sideTiltRotation);
    }

    private static bool IsPositionValid(double3 position)
    {
        // Rejects positions with any NaN or infinite component; GetPtpData skips such samples.
        return !math.any(math.isnan(position)) && !math.any(math.isinf(position));
    }

    public float GetUvertureAngle(float inputAngle)
    {
        float minHeight = 10f;
        float maxHeight = 600000f;
        // Maps the height offset to 0..1 between 10 and 600000 without clamping, so heights
        // outside that range push the result past 5..50.
        float percentage = math.unlerp(minHeight, maxHeight, CameraSettings.HeightOffset);

        // Example: a height offset of 300005 gives 0.5 and so 27.5; an input angle of 90 adds 9,
        // for a result of 36.5.
        return math.lerp(5, 50, percentage) + math.abs(inputAngle*0.1f) ;
    }
}
