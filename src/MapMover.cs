/*
 * Moves the ArcGIS map camera's high-precision transform along lists of universe-space points as
 * Unity coroutines, advancing one step per frame. MoveZoom and MoveCircling ease along polylines
 * by travelled distance and share the static CurrentTime clock, which MoveCircling can resume
 * from. SetObject places the camera at a given time without animating. FlyThroughPoints splits a
 * path into a fast 80% and a slowing tail, driving MoveSegment for each piece and keeping the
 * camera's attitude fixed relative to the local ENU frame, while FlyThroughPointsSimple spreads a
 * duration by length and aims at the universe origin. Every animated loop except the simple flight
 * stalls without advancing time while tiles load during recording.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.View;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;


public class MapMover : MonoBehaviour
{
    [SerializeField] private ArcGISMapComponent _mapComponent;
    [SerializeField] private HPTransform _mapCameraHpTransform;
    [SerializeField] private MapUpdater _mapUpdater;
    [SerializeField] MonitorState _monitorState;
    [SerializeField] PointMover _pointMover;
    [SerializeField] VideoRecorder _videoRecorder;

    /// <summary>
    /// Number of sample steps per Bezier entry in MoveZoom: segment i reads positions i*51 through
    /// i*51+51, so neighbouring segments share their boundary sample and n segments are filled
    /// exactly by 51*n+1 samples.
    /// </summary>
    internal int pointsPerSegment = 51;
    /// <summary>
    /// Shared by all instances. MoveZoom resets it, and MoveCircling resets it when fromStart is
    /// set; both add each frame's deltaTime, and MoveCircling reads it back to resume part-way.
    /// </summary>
    public static float CurrentTime { get; set; } = 0.0f;

    /// <summary>
    /// Handle of the running FlyThroughPointsSimple only, so a new simple flight can stop the
    /// previous one; flights started by FlyCoroutine are not stored here.
    /// </summary>
    private Coroutine flyCoroutine;
    /// <summary>
    /// Plays each Bezier segment over its own datas[i].Time, easing with SmoothStep and moving at
    /// constant speed along the segment's sampled distance rather than by sample index. The reverse
    /// flag reverses both caller lists in place, so they stay reversed after the call.
    /// </summary>
    public IEnumerator MoveZoom(List<double3> positions, List<BezierData> datas, bool reverse)
    {
        CurrentTime = 0f;
        // LOGClipTime is rebuilt below as the sum of every segment time that is played.
        TrackFollowingProcessing.LOGClipTime = 0f;
        int numSegments = datas.Count;
        if (reverse)
        {
            positions.Reverse();
            datas.Reverse();
        }

        for (int i = 0; i < numSegments; i++)
        {
            int startIndex = i * pointsPerSegment;
            // Clamping to the last index keeps j + 1 in range for a short final block; example
            // with 120 samples: segment 2 starts at 102 and ends at 119 instead of 153.
            int endIndex = math.min(startIndex + pointsPerSegment, positions.Count - 1);

            // For each block that starts past the samples while recording, SwitchRecorder(false)
            // is called and the block is skipped.
            if (startIndex >= positions.Count && RecorderController.IsRecording)
            {
                _videoRecorder.SwitchRecorder(false);
                continue;
            }

            // Reached when the block starts past the last sample and no recording is running.
            if(endIndex < startIndex) continue;

            if(endIndex >= positions.Count) continue;

            // The block's length is measured once; each frame then maps eased progress to a
            // distance along it.
            float totalDistance = 0;
            for (int j = startIndex; j < endIndex; j++)
            {
                totalDistance += (float)math.distance(positions[j], positions[j + 1]);
            }
            TrackFollowingProcessing.LOGClipTime += datas[i].Time;
            float elapsedTime = 0.0f;

            // A segment whose Time is zero or less plays no frames and leaves the camera where the
            // previous segment ended.
            while (elapsedTime < datas[i].Time)
            {
                // Time is frozen while tiles stream during recording, so frames captured during
                // loading never advance the path.
                while(MonitorState.IsTilesLoading && RecorderController.IsRecording)
                {
                    yield return null;
                }

                elapsedTime += Time.deltaTime;
                CurrentTime += Time.deltaTime;
                float t = elapsedTime / datas[i].Time;
                // Mathf.SmoothStep clamps t to 0..1, so the frame where elapsedTime overshoots
                // lands exactly on the block end; example: t of 0.5 stays 0.5, and t of 0.25
                // becomes 0.15625.
                t = Mathf.SmoothStep(0.0f, 1.0f, t);

                float distanceTraveled = t * totalDistance;
                float currentDistance = 0;

                for (int j = startIndex; j < endIndex; j++)
                {
                    if (j >= positions.Count - 1)
                    {
                        break;
                    }

                    double3 startPos = positions[j];
                    double3 endPos = positions[j + 1];
                    float segmentDistance = (float)math.distance(startPos, endPos);

                    // This finds the sample pair that contains the travelled distance and
                    // interpolates linearly within it. A zero-length pair gives its start point.
                    if (currentDistance + segmentDistance >= distanceTraveled)
                    {
                        float localT = segmentDistance > 0 ? (distanceTraveled - currentDistance) / segmentDistance : 0f;
                        double3 pos = math.lerp(startPos, endPos, localT);
                        _mapCameraHpTransform.UniversePosition = pos;
                        break;
                    }

                    currentDistance += segmentDistance;
                }

                yield return null;
            }
        }
    }

    /// <summary>
    /// Starts FlyThroughPoints without keeping its handle, so StopFlyCoroutine cannot stop this
    /// flight.
    /// </summary>
    public void FlyCoroutine(List<double3> points, double3 focusPoint, float totalDuration, float offsetX = 0.0f)
    {
        StartCoroutine(FlyThroughPoints(points, focusPoint, totalDuration, offsetX));
    }

    public IEnumerator FlyThroughPoints(List<double3> points, double3 focusPoint, float totalDuration, float offsetX = 0.0f)
    {
        if (points == null || points.Count < 2)
            yield break;

        // 각 구간의 길이를 계산하고 전체 거리 계산
        double totalDistance = 0.0;
        List<double> segmentLengths = new List<double>();

        for (int i = 0; i < points.Count - 1; i++)
        {
            double length = math.distance(points[i], points[i + 1]);
            segmentLengths.Add(length);
            totalDistance += length;
        }

        List<(double3 start, double3 end, double length)> firstPartSegments = new List<(double3, double3, double)>();
        List<(double3 start, double3 end, double length)> secondPartSegments = new List<(double3, double3, double)>();

        // 첫 구간에서 보간된 지점을 미리 계산하고 저장
        double stopDistance = totalDistance * 0.8;
        double currentDistance = 0.0;
        // Segments are taken whole while they end at or before the 80% mark; the one crossing the
        // mark is split there, with zero-length pieces dropped. Example lengths 10, 10, 10, 10:
        // the mark is 32, so three whole segments plus the first 2 units of the fourth go first,
        // and the other 8 units start the second part. With 4, 4, 2 the mark 8 falls on a
        // boundary, so the third segment goes entirely to the second part.
        for (int i = 0; i < segmentLengths.Count; i++)
        {
            double segmentLength = segmentLengths[i];
            if (currentDistance + segmentLength <= stopDistance)
            {
                firstPartSegments.Add((points[i], points[i + 1], segmentLength));
                currentDistance += segmentLength;
            }
            else
            {
                double remainingDistance = stopDistance - currentDistance;
                double t = remainingDistance / segmentLength;
                double3 interpolationPoint = math.lerp(points[i], points[i + 1], (float)t);

                // 첫 구간의 일부 추가
                if (remainingDistance > 0)
                {
                    firstPartSegments.Add((points[i], interpolationPoint, remainingDistance));
                }

                // 두 번째 구간에 남은 부분 추가
                if (segmentLength - remainingDistance > 0)
                {
                    secondPartSegments.Add((interpolationPoint, points[i + 1], segmentLength - remainingDistance));
                }

                // 나머지 구간 전체를 두 번째 구간에 추가
                for (int j = i + 1; j < points.Count - 1; j++)
                {
                    secondPartSegments.Add((points[j], points[j + 1], segmentLengths[j]));
                }
                break;
            }
        }
        // 고정된 회전값을 유지하기 위한 변수
        double4x4 enuMatrix = _mapComponent.View.GetENUReference(points[0]);
        quaternion currentRotation = _mapCameraHpTransform.UniverseRotation;
        // Removing the ENU rotation at the first point leaves the camera's attitude in local
        // east-north-up terms; MoveSegment multiplies it back onto the ENU rotation at each new
        // position, so the attitude relative to the local frame stays the same as the globe curves
        // beneath.
        quaternion fixedRot = math.mul(math.inverse(enuMatrix.GetRotation()), currentRotation);

        // 첫 번째 비율: 80%에 해당하는 빠른 구간 이동
        double firstPartTotalLength = firstPartSegments.Sum(s => s.length);

        foreach (var segment in firstPartSegments)
        {
            // Each first-part segment gets a share of 80% of totalDuration equal to its share of
            // the first part's length; example: with totalDuration 10, a 2-unit piece of a 32-unit
            // first part takes 0.5 s.
            float segmentDuration = (float)(segment.length / firstPartTotalLength) * totalDuration * 0.8f;
            // Yielding the nested iterator makes this coroutine wait until MoveSegment finishes
            // before starting the next piece.
            yield return MoveSegment(segment.start, segment.end, segmentDuration, fixedRot);
        }

        // 두 번째 비율: 20%에 해당하는 저속 구간 이동
        double secondPartTotalLength = secondPartSegments.Sum(s => s.length);
        float secondPartDuration = totalDuration * 0.2f;
        double targetDistance = secondPartTotalLength * 0.95;

        double traveledDistance = 0.0;
        // A speed in distance per second: the second part's length spread over 20% of the total
        // duration. Each segment's time is then its length divided by this speed.
        float speed = (float)(secondPartTotalLength / secondPartDuration);
        bool targetReached = false;
        // Before the 95% point each segment's base time is multiplied by this factor, which then
        // grows by 1.2, so successive segments take 1, 1.2, 1.44 times their base time. Example: 8
        // units over 2 s gives speed 4, so a 2-unit segment's base time is 0.5 s.
        float acceleration = 1.0f;
        foreach (var segment in secondPartSegments)
        {
            if (!targetReached)
            {
                float segmentDuration = (float)(segment.length / speed) * acceleration;
                acceleration = acceleration * 1.2f;
                traveledDistance += segment.length;
                // The segment that reaches 95% is split there: the piece before uses the already
                // raised factor, and the piece after is stretched ten times. Example: with 8 units
                // in total the target is 7.6, so a last segment spanning 6 to 8 splits 1.6 units
                // in, leaving 0.4 units to crawl.
                if (traveledDistance >= targetDistance)
                {
                    var localDistance = targetDistance - (traveledDistance - segment.length);
                    var localT = localDistance / segment.length;
                    var localEnd = math.lerp(segment.start, segment.end, (float)localT);

                    yield return MoveSegment(segment.start, localEnd, (float)(localDistance / speed) * acceleration, fixedRot);
                    yield return MoveSegment(localEnd, segment.end, (float)((segment.length - localDistance) / speed) * acceleration * 10, fixedRot);
                    targetReached = true;
                }
                else
                {
                    yield return MoveSegment(segment.start, segment.end, segmentDuration, fixedRot);
                }
            }
            else
            {
                // Segments after the split keep the tenfold stretch and the last factor, which no
                // longer grows.
                float segmentDuration = (float)(segment.length / speed) * acceleration * 10;
                yield return MoveSegment(segment.start, segment.end, segmentDuration, fixedRot);
            }
        }

        _mapCameraHpTransform.UniversePosition = points[points.Count - 1]; // 최종 위치 보정
        
        // The rotation is recomputed from the ENU frame at the final point, so the pose matches
        // what MoveSegment would give there.
        _mapCameraHpTransform.UniverseRotation = math.mul(
                _mapComponent.View
                    .GetENUReference(points[points.Count - 1])
                    .GetRotation(),
                fixedRot);
    }

    
    /// <summary>
    /// Lerps from start to end over duration seconds, taking the ENU frame at each frame's position
    /// and reapplying fixedRot. A duration of zero or less skips the loop, and only the final snap
    /// to end runs.
    /// </summary>
    private IEnumerator MoveSegment(double3 start, double3 end, float duration, quaternion fixedRot)
    {
        float t = 0f;

        while (t < duration)
        {
            // As in MoveZoom, time stands still while tiles load during recording.
            while (MonitorState.IsTilesLoading && RecorderController.IsRecording)
            {
                yield return null;
            }
            t += Time.deltaTime;
            // Clamp01 stops the last frame overshooting end when deltaTime pushes t past duration.
            float progress = Mathf.Clamp01(t / duration);
            double3 currentPosition = math.lerp(start, end, progress);

            // 고정된 회전 값으로 위치 및 회전 업데이트
            double4x4 enuMatrix = _mapComponent.View.GetENUReference(currentPosition);

            // 고정된 회전값을 ENU 좌표계를 기준으로 적용
            quaternion offset = math.mul(enuMatrix.GetRotation(), fixedRot);

            _mapCameraHpTransform.UniversePosition = currentPosition;
            _mapCameraHpTransform.UniverseRotation = offset; // 고정된 회전값 유지


            yield return null;
        }

        // 구간 끝에서 위치 보정
        _mapCameraHpTransform.UniversePosition = end;
        _mapCameraHpTransform.UniverseRotation = math.mul(
                    _mapComponent.View.GetENUReference(end)
                        .GetRotation(),
                    fixedRot);
    }

    /// <summary>
    /// Does nothing for a null list, and onComplete is not called then. Otherwise a simple flight
    /// already running is stopped first, so two simple flights do not drive the camera together.
    /// </summary>
    public void FlySimpleCoroutine(List<double3> points, float totalDuration = 5.0f, System.Action onComplete = null)
    {
        if (points == null)
            return;

        StopFlyCoroutine();
        flyCoroutine = StartCoroutine(FlyThroughPointsSimple(points, totalDuration, onComplete));
    }

    /// <summary>
    /// A flight stopped this way skips its final snap and its onComplete callback.
    /// </summary>
    public void StopFlyCoroutine()
    {
        if (flyCoroutine != null)
            StopCoroutine(flyCoroutine);
    }

    /// <summary>
    /// Splits totalDuration over the segments by length and lerps each one, aiming the camera at
    /// the universe origin with world up as the up hint. A list of fewer than two points calls
    /// onComplete at once.
    /// </summary>
    public IEnumerator FlyThroughPointsSimple(List<double3> points, float totalDuration = 5.0f, System.Action onComplete = null)
    {
        if (points == null || points.Count < 2)
        {
            onComplete?.Invoke();
            yield break;
        }

        // 각 구간의 길이를 계산하고 전체 거리 계산
        double totalDistance = 0.0;
        List<double> segmentLengths = new List<double>();

        for (int i = 0; i < points.Count - 1; i++)
        {
            double length = math.distance(points[i], points[i + 1]);
            segmentLengths.Add(length);
            totalDistance += length;
        }

        // 각 구간에 배정된 시간 계산
        for (int i = 0; i < points.Count - 1; i++)
        {
            double3 startPosition = points[i];
            double3 endPosition = points[i + 1];
            double segmentLength = segmentLengths[i];
            // Example: lengths 1 and 3 with the default 5 s give 1.25 s and 3.75 s. If all points
            // coincide, 0/0 makes the duration NaN, the loop below never runs, and the final snap
            // sets the pose.
            float segmentDuration = (float)(segmentLength / totalDistance) * totalDuration;

            // 구간 이동
            float t = 0.0f;
            while (t < segmentDuration)
            {
                t += Time.deltaTime;
                float normalizedTime = Mathf.Clamp01(t / segmentDuration);

                // 현재 위치를 보간
                double3 newPosition = math.lerp(startPosition, endPosition, normalizedTime);
                _mapCameraHpTransform.UniversePosition = newPosition;

                // 회전 보간
                quaternion newRotation = quaternion.LookRotation(
                    (float3)math.normalize(-newPosition),
                    math.up()
                );
                _mapCameraHpTransform.UniverseRotation = newRotation;

                yield return null;
            }
        }

        // 마지막 지점 보정
        double3 finalPosition = points[points.Count - 1];
        _mapCameraHpTransform.UniversePosition = finalPosition;
        _mapCameraHpTransform.UniverseRotation = quaternion.LookRotation(
            (float3)math.normalize(-finalPosition),
            math.up()
        );

        // 완료 콜백 호출
        onComplete?.Invoke();
    }

    /// <summary>
    /// Places the camera at one moment of a path played at constant speed over totalTime, without
    /// easing or animation, aiming it at focusPoint. Example: totalTime 10, currentTime 2.5 and a
    /// 400-unit path put the camera 100 units along. Out-of-range times log a warning and leave the
    /// camera unchanged.
    /// </summary>
    public void SetObject(float currentTime, List<double3> positions, float totalTime, double3 focusPoint, float offsetX = 0.0f)
    {
        if (currentTime < 0 || currentTime > totalTime)
        {
            Debug.LogWarning("Current time must be between 0 and total time.");
            return;
        }

        int pointCount = positions.Count;
        if (pointCount < 2)
        {
            return;
        }

        float totalDistance = 0;

        for (int i = 0; i < pointCount - 1; ++i)
        {
            totalDistance += (float)math.distance(positions[i], positions[i + 1]);
        }

        float t = currentTime / totalTime;
        float distanceTraveled = t * totalDistance;
        float currentDistance = 0;

        for (int i = 0; i < pointCount - 1; ++i)
        {
            double3 startPos = positions[i];
            double3 endPos = positions[i + 1];
            float segmentDistance = (float)math.distance(startPos, endPos);

            if (currentDistance + segmentDistance >= distanceTraveled)
            {
                float localT = segmentDistance > 0 ? (distanceTraveled - currentDistance) / segmentDistance : 0f;
                double3 newPos = math.lerp(startPos, endPos, localT);

                SetCameraPositionAndRotation(newPos, focusPoint, offsetX);
                return;
            }

            currentDistance += segmentDistance;
        }

        // Ensure the camera is set to the last position
        SetCameraPositionAndRotation(positions[pointCount - 1], focusPoint, offsetX);
    }

    /// <summary>
    /// Moves along positions over totalTime and aims at focusPoint each frame, either linearly or
    /// eased with SmoothStep. Unless fromStart is set, it resumes at the static CurrentTime clamped
    /// to 0..totalTime and places the camera at that point before the first frame.
    /// </summary>
    public IEnumerator MoveCircling(List<double3> positions, float totalTime, double3 focusPoint, bool useSmoothStep, bool fromStart, float offsetX = 0.0f)
    {
        if (fromStart)
        {
            CurrentTime = 0f;
        }
        // Unlike MoveZoom, LOGClipTime is set to the full clip length even when resuming.
        TrackFollowingProcessing.LOGClipTime = totalTime;
        int pointCount = positions.Count;
        
        if (pointCount < 2)
        {
            yield break;
        }

        float totalDistance = 0;

        for (int i = 0; i < pointCount - 1; ++i)
        {
            totalDistance += (float)math.distance(positions[i], positions[i + 1]);
        }

        // Example: CurrentTime 3 with totalTime 10 starts elapsedTime at 3, so the remaining 7 s
        // play. CurrentTime past 10 clamps to 10, the loop does not run, and only the final
        // placement happens.
        float loadedTIme = Mathf.Clamp(CurrentTime, 0.0f, totalTime);
        float elapsedTime = 0f;

        if (loadedTIme > 0.0f)
        {
            elapsedTime = loadedTIme;

            float t = elapsedTime / totalTime;
            t = useSmoothStep ? Mathf.SmoothStep(0.0f, 1.0f, t) : t;
            float distanceTraveled = t * totalDistance;
            float currentDistance = 0;
            for (int i = 0; i < pointCount - 1; ++i)
            {
                double3 startPos = positions[i];
                double3 endPos = positions[i + 1];
                float segmentDistance = (float)math.distance(startPos, endPos);

                if (currentDistance + segmentDistance >= distanceTraveled)
                {
                    float localT = segmentDistance > 0 ? (distanceTraveled - currentDistance) / segmentDistance : 0f;
                    double3 newPos = math.lerp(startPos, endPos, localT);
                    SetCameraPositionAndRotation(newPos, focusPoint, offsetX);
                    break;
                }
                currentDistance += segmentDistance;
            }
        }

        while (elapsedTime < totalTime)
        {
            while(MonitorState.IsTilesLoading && RecorderController.IsRecording)
            {
                yield return null;
            }

            elapsedTime += Time.deltaTime;
            // CurrentTime keeps counting alongside elapsedTime, so a later call without fromStart
            // picks up from here.
            CurrentTime += Time.deltaTime;

            float t = elapsedTime / totalTime;
            t = useSmoothStep? Mathf.SmoothStep(0.0f, 1.0f, t) : t;
            float distanceTraveled = t * totalDistance;
            float currentDistance = 0;

            for (int i = 0; i < pointCount - 1; ++i)
            {
                double3 startPos = positions[i];
                double3 endPos = positions[i + 1];
                float segmentDistance = (float)math.distance(startPos, endPos);

                if (currentDistance + segmentDistance >= distanceTraveled)
                {
                    float localT = segmentDistance > 0 ? (distanceTraveled - currentDistance) / segmentDistance : 0f;
                    double3 newPos = math.lerp(startPos, endPos, localT);
                    SetCameraPositionAndRotation(newPos, focusPoint, offsetX);
                    break;
                }
                currentDistance += segmentDistance;
            }

            yield return null;
        }

        // The final placement covers the overshooting last frame, where distanceTraveled exceeds
        // the path and the search finds no segment.
        SetCameraPositionAndRotation(positions[pointCount - 1], focusPoint, offsetX);
    }

    /// <summary>
    /// Unlike the focus-point overload, this one uses world up rather than the radial direction as
    /// the up hint.
    /// </summary>
    public void SetCameraPositionAndRotation(double3 position)
    {
        // 값 유효성 검사
        if (!IsPositionValid(position))
        {
            return;
        }

        _mapCameraHpTransform.UniversePosition = position;

        // The look direction is toward the origin. Invalid (NaN/Inf) positions are ignored so the
        // transform is never poisoned.
        double3 lookDirection = math.normalize(-position);

        quaternion rotation = quaternion.LookRotation((float3)lookDirection, math.up()); 
        _mapCameraHpTransform.UniverseRotation = rotation;

    }

    /// <summary>
    /// Aims the camera from position at focusPoint, using the direction from the universe origin
    /// through position as up, then applies offsetY and offsetX on top.
    /// </summary>
    public void SetCameraPositionAndRotation(double3 position, double3 focusPoint, float offsetX, float offsetY = 0.0f)
    {
        _mapCameraHpTransform.UniversePosition = position;

        double3 forward = math.normalize(focusPoint - position);

        double3 up = math.normalize(position);

        quaternion rotation = quaternion.LookRotation((float3)forward, (float3)up);

        Matrix4x4 enuMatrix = _mapComponent.View.GetENUReference(position)
                                                .ToMatrix4x4();

        // Multiplying on the left turns about the fixed second column of the ENU matrix at
        // position; AngleAxis takes offsetY in degrees.
        rotation = math.mul(Quaternion.AngleAxis(offsetY, enuMatrix.GetColumn(1)), rotation);

        // Multiplying on the right turns about the camera's own X axis, after offsetX is converted
        // from degrees to radians.
        rotation = math.mul(rotation, quaternion.Euler(math.radians(offsetX), 0, 0));
        
        _mapCameraHpTransform.UniverseRotation = rotation;
    }

    /// <summary>
    /// Uses the same math as the four-argument SetCameraPositionAndRotation but returns the pose
    /// without touching the camera; position comes back unchanged.
    /// </summary>
    public (double3 position, quaternion rotation) CalculateCameraPositionAndRotation(double3 position, double3 focusPoint, float offsetX, float offsetY = 0.0f)
    {
        double3 forward = math.normalize(focusPoint - position);

        double3 up = math.normalize(position);

        quaternion rotation = quaternion.LookRotation((float3)forward, (float3)up);

        Matrix4x4 enuMatrix = _mapComponent.View.GetENUReference(position)
                                                .ToMatrix4x4();

        rotation = math.mul(Quaternion.AngleAxis(offsetY, enuMatrix.GetColumn(1)), rotation);
        rotation = math.mul(rotation, quaternion.Euler(math.radians(offsetX), 0, 0));
        return (position, rotation);
    }

    // 입력값 검사 함수
    private bool IsPositionValid(double3 position)
    {
        // NaN 또는 Infinity 값 체크
        if (math.any(math.isnan(position)) || math.any(math.isinf(position)))
        {
            return false;
        }

        return true;
    }
}
