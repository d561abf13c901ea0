using ArcGIS.Samples.Storage.Models;
using ArcGIS.Samples.Storage.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ArcGIS.Samples.Storage
{
    /// <summary>
    /// Data-access facade over one SQLite connection. It keeps users, events, tracks with their
    /// points, placemarks, objects, clips, clip entities and the three kinds of clip camera-path
    /// versions. Reads for a parent return children sorted by their Order value. Deletes cascade by
    /// hand to dependent rows.
    /// </summary>
    public class SqlContentService
    {
        private readonly GenericRepository<TrackTable> _trackRepo;
        private readonly GenericRepository<PlacemarkTable> _placemarkRepo;
        private readonly GenericRepository<ObjectTable> _objectRepo;
        private readonly GenericRepository<ClipTable> _clipRepo;
        private readonly GenericRepository<ClipEntityTable> _clipEntityRepo;
        private readonly GenericRepository<PointTable> _pointRepo;
        private readonly GenericRepository<TrackFollowingTable> _trackFollowingRepo;
        private readonly GenericRepository<PtpTable> _ptpRepo;
        private readonly GenericRepository<CirclingAroundTable> _circlingAroundRepo;
        private readonly GenericRepository<EventTable> _eventRepo;
        private readonly GenericRepository<UserTable> _userRepo;

        /// <summary>
        /// All repositories share the one connection passed in, so every table lives in the same
        /// database.
        /// </summary>
        public SqlContentService(SQLite.SQLiteAsyncConnection db)
        {
            _trackRepo = new GenericRepository<TrackTable>(db);
            _placemarkRepo = new GenericRepository<PlacemarkTable>(db);
            _objectRepo = new GenericRepository<ObjectTable>(db);
            _clipRepo = new GenericRepository<ClipTable>(db);
            _clipEntityRepo = new GenericRepository<ClipEntityTable>(db);
            _pointRepo = new GenericRepository<PointTable>(db);
            _trackFollowingRepo = new GenericRepository<TrackFollowingTable>(db);
            _ptpRepo = new GenericRepository<PtpTable>(db);
            _circlingAroundRepo = new GenericRepository<CirclingAroundTable>(db);
            _eventRepo = new GenericRepository<EventTable>(db);
            _userRepo = new GenericRepository<UserTable>(db);
        }

        #region User Operations

        /// <summary>
        /// Returns null when no user has this id.
        /// </summary>
        public async Task<UserTable> GetUser(int userId)
        {
            var users = await _userRepo.GetWhereAsync(u => u.Id == userId);
            // Ids are unique, so at most one row can match.
            return users.FirstOrDefault();
        }

        public async Task<UserTable> CreateUser(string name)
        {
            // The row is returned after insertion, so the caller works with the same instance that
            // was written.
            var user = new UserTable { Name = name };
            await _userRepo.InsertAsync(user);
            return user;
        }

        #endregion

        #region Event Operations

        public async Task UpdateUser(UserTable user)
        {
            await _userRepo.UpdateAsync(user);
        }

        /// <summary>
        /// Gets events for a user, ordered by their order value.
        /// </summary>
        public async Task<List<EventTable>> GetEvents(int userId)
        {
            // Loads every event row and filters in memory. Cost grows with the whole table, not
            // just this user's events.
            var events = await _eventRepo.GetAllAsync();
            return events
                .Where(e => e.UserTableId == userId)
                .OrderBy(e => e.Order)
                .ToList();
        }

        public async Task<EventTable> CreateEvent(int userId, string name)
        {
            // Order is not set here and keeps its default, so new events sort by that default
            // against existing ones.
            var evt = new EventTable
            {
                UserTableId = userId,
                Name = name
            };

            await _eventRepo.InsertAsync(evt);
            return evt;
        }

        public async Task UpdateEvent(EventTable evt)
        {
            await _eventRepo.UpdateAsync(evt);
        }

        /// <summary>
        /// The order matters here. Event content is looked up by eventId, which only works while
        /// the child rows still carry that id.
        /// </summary>
        public async Task DeleteEvent(int eventId)
        {
            // First delete all related content
            await DeleteEventContent(eventId);

            // Then delete the event itself
            await _eventRepo.DeleteAsync(eventId);
        }

        #endregion

        #region Track Operations

        /// <summary>
        /// Gets tracks for an event, ordered by their order value.
        /// </summary>
        public async Task<List<TrackTable>> GetTracks(int eventId)
        {
            // Loads every track row and filters by event in memory.
            var tracks = await _trackRepo.GetAllAsync();
            return tracks
                .Where(t => t.EventTableId == eventId)
                .OrderBy(t => t.Order)
                .ToList();
        }

        public async Task<TrackTable> AddTrackToEvent(TrackTable trackTable)
        {
            await _trackRepo.InsertAsync(trackTable);
            return trackTable;
        }

        public async Task UpdateTrack(TrackTable track)
        {

            await _trackRepo.UpdateAsync(track);
        }

        /// <summary>
        /// Cascade order is points, then clip entities of type "Track", then the track row.
        /// </summary>
        public async Task DeleteTrack(int trackId)
        {
            // First delete all points in this track
            var points = await GetTrackPoints(trackId);
            // An empty track skips the bulk delete, so no call is made with an empty id list.
            if (points.Count > 0)
            {
                var pointIds = points.Select(p => p.Id).ToList();
                await DeleteTrackPoints(pointIds);
            }

            // Then delete all clip entities referring to this track
            await DeleteEntityFromAllClips(trackId, "Track");

            // Finally delete the track itself
            await _trackRepo.DeleteAsync(trackId);
        }

        #endregion

        #region Point Operations

        /// <summary>
        /// Gets points for a track, ordered by their order value.
        /// </summary>
        public async Task<List<PointTable>> GetTrackPoints(int trackId)
        {
            // Filters by track in the query. Sorting by Order is then done in memory, since the
            // repository returns rows unordered.
            var points = await _pointRepo.GetWhereAsync(p => p.TrackTableId == trackId);
            return points.OrderBy(p => p.Order).ToList();
        }

        public async Task AddPointToTrack(int trackId, double lat, double lon)
        {
            // Order is not set, so the point keeps its default Order and sorts with other points
            // holding that value.
            var point = new PointTable
            {
                TrackTableId = trackId,
                Latitude = lat,
                Longitude = lon
            };
            await _pointRepo.InsertAsync(point);
        }

        /// <summary>
        /// Bulk insert points for better performance with large datasets
        /// </summary>
        public async Task AddPointsToTrack(int trackId, List<PointTable> points)
        {
            // Points are inserted exactly as passed, so each one must already have its
            // TrackTableId and Order set by the caller.
            await _pointRepo.InsertAllAsync(points);
        }

        /// <summary>
        /// Updates a single point
        /// </summary>
        public async Task UpdatePoint(PointTable point)
        {
            await _pointRepo.UpdateAsync(point);
        }

        /// <summary>
        /// Bulk update points for better performance
        /// </summary>
        public async Task UpdatePoints(List<PointTable> points)
        {
            await _pointRepo.UpdateAllAsync(points);
        }

        /// <summary>
        /// Deletes a single point
        /// </summary>
        public async Task DeleteTrackPoint(int pointId)
        {
            await _pointRepo.DeleteAsync(pointId);
        }

        /// <summary>
        /// Bulk delete points for better performance
        /// </summary>
        public async Task DeleteTrackPoints(List<int> pointIds)
        {
            // Deletes by primary key. Ids that no longer exist are passed through to the
            // repository as given.
            await _pointRepo.DeleteAllAsync(pointIds);
        }

        /// <summary>
        /// More efficient check if a track has any points
        /// Uses AnyAsync from repository for direct database query
        /// </summary>
        public async Task<bool> HasPointsInTrack(int trackId)
        {
            // Answers without loading the point rows themselves.
            return await _pointRepo.AnyAsync(p => p.TrackTableId == trackId);
        }

        /// <summary>
        /// Gets all points for all tracks in an event, grouped by track ID
        /// </summary>
        public async Task<Dictionary<int, List<PointTable>>> GetAllTrackPointsByEvent(int eventId)
        {
            // Get all tracks for this event
            var trackIds = (await GetTracks(eventId))
                .Select(t => t.Id).ToList();

            // Get all points for these tracks in one query
            var allPoints = await _pointRepo.GetWhereAsync(p => trackIds.Contains(p.TrackTableId));

            // Group by track ID for easy access
            return allPoints
                .GroupBy(p => p.TrackTableId)
                .ToDictionary(g => g.Key, g => g.OrderBy(p => p.Order).ToList());
        }

        #endregion

        #region Placemark Operations

        /// <summary>
        /// Gets placemarks for an event, ordered by their order value.
        /// </summary>
        public async Task<List<PlacemarkTable>> GetPlacemarks(int eventId)
        {
            var placemarks = await _placemarkRepo.GetAllAsync();
            return placemarks
                .Where(p => p.EventTableId == eventId)
                .OrderBy(p => p.Order)
                .ToList();
        }

        public async Task<PlacemarkTable> AddPlacemarkToEvent(PlacemarkTable placemark)
        {
            await _placemarkRepo.InsertAsync(placemark);
            return placemark;
        }

        public async Task UpdatePlacemark(PlacemarkTable placemark)
        {
            await _placemarkRepo.UpdateAsync(placemark);
        }

        public async Task DeletePlacemark(int placemarkId)
        {
            // First delete all clip entities referring to this placemark
            await DeleteEntityFromAllClips(placemarkId, "Placemark");

            // Then delete the placemark itself
            await _placemarkRepo.DeleteAsync(placemarkId);
        }

        #endregion

        #region Object Operations

        /// <summary>
        /// Gets objects for an event, ordered by their order value.
        /// </summary>
        public async Task<List<ObjectTable>> GetObjects(int eventId)
        {
            var objects = await _objectRepo.GetAllAsync();
            return objects
                .Where(o => o.EventTableId == eventId)
                .OrderBy(o => o.Order)
                .ToList();
        }

        public async Task<ObjectTable> AddObjectToEvent(ObjectTable objectTable)
        {
            await _objectRepo.InsertAsync(objectTable);
            return objectTable;
        }

        public async Task UpdateObject(ObjectTable obj)
        {
            await _objectRepo.UpdateAsync(obj);
        }

        public async Task DeleteObject(int objectId)
        {
            // First delete all clip entities referring to this object
            await DeleteEntityFromAllClips(objectId, "Object");

            // Then delete the object itself
            await _objectRepo.DeleteAsync(objectId);
        }

        #endregion

        #region Clip Operations

        /// <summary>
        /// Gets clips for an event, ordered by their order value.
        /// </summary>
        public async Task<List<ClipTable>> GetClips(int eventId)
        {
            var clips = await _clipRepo.GetAllAsync();
            return clips
                .Where(c => c.EventTableId == eventId)
                .OrderBy(c => c.Order)
                .ToList();
        }

        public async Task<ClipTable> AddClipToEvent(ClipTable clipTable)
        {
            await _clipRepo.InsertAsync(clipTable);
            return clipTable;
        }

        public async Task UpdateClip(ClipTable clip)
        {
            await _clipRepo.UpdateAsync(clip);
        }

        public async Task DeleteClip(int clipId)
        {
            // First delete all related clip entities and version data
            await DeleteClipContent(clipId);

            // Then delete the clip itself
            await _clipRepo.DeleteAsync(clipId);
        }

        public async Task<ClipTable> GetClipById(int id)
        {
            // Returns null when no clip has this id.
            return (await _clipRepo.GetWhereAsync(c => c.Id == id)).FirstOrDefault();
        }

        #endregion

        #region ClipEntity Operations

        /// <summary>
        /// Gets clip entities for a clip, ordered by their order value.
        /// </summary>
        public async Task<List<ClipEntityTable>> GetClipEntities(int clipId)
        {
            // Loads every clip entity and filters by clip in memory.
            var entities = await _clipEntityRepo.GetAllAsync();
            return entities
                .Where(ce => ce.ClipTableId == clipId)
                .OrderBy(ce => ce.Order)
                .ToList();
        }

        /// <summary>
        /// Gets clip entities filtered by entity type
        /// </summary>
        public async Task<List<ClipEntityTable>> GetClipEntitiesByType(int clipId, string entityType)
        {
            // Type comparison is an exact, case-sensitive string match.
            var entities = await _clipEntityRepo.GetAllAsync();
            return entities
                .Where(ce => ce.ClipTableId == clipId && ce.EntityType == entityType)
                .OrderBy(ce => ce.Order)
                .ToList();
        }

        public async Task<ClipEntityTable> AddClipEntity(ClipEntityTable entity)
        {
            // A null or empty EntityType is rejected before any write, so stored clip entities
            // always carry a type for the type-filtered lookups and deletes.
            if (string.IsNullOrEmpty(entity.EntityType))
            {
                throw new ArgumentException("EntityType must be specified");
            }

            await _clipEntityRepo.InsertAsync(entity);
            return entity;
        }

        public async Task UpdateClipEntity(ClipEntityTable entity)
        {
            // Same rule as on insert, so an update cannot clear the type.
            if (string.IsNullOrEmpty(entity.EntityType))
            {
                throw new ArgumentException("EntityType must be specified");
            }

            await _clipEntityRepo.UpdateAsync(entity);
        }

        /// <summary>
        /// Removes a clip entity by its own ID
        /// </summary>
        public async Task RemoveEntityFromClip(int clipEntityId)
        {
            await _clipEntityRepo.DeleteAsync(clipEntityId);
        }

        /// <summary>
        /// Removes an entity from all clips by entity ID and entity type
        /// </summary>
        public async Task RemoveEntityFromClip(int entityId, string entityType)
        {
            // Removes matching clip entities across all clips, one delete per row. An id/type pair
            // with no matches does nothing.
            var entities = await _clipEntityRepo.GetWhereAsync(ce =>
                ce.EntityId == entityId &&
                ce.EntityType == entityType);

            foreach (var entity in entities)
            {
                await _clipEntityRepo.DeleteAsync(entity.Id);
            }
        }

        #endregion

        #region Version Operations

        public async Task<List<TrackFollowingTable>> GetTrackFollowingVersions(int clipId)
        {
            var versions = await _trackFollowingRepo.GetAllAsync();
            return versions
                .Where(v => v.ClipTableId == clipId)
                .OrderBy(v => v.Order)
                .ToList();
        }

        public async Task<List<PtpTable>> GetPtpVersions(int clipId)
        {
            var versions = await _ptpRepo.GetAllAsync();
            return versions
                .Where(v => v.ClipTableId == clipId)
                .OrderBy(v => v.Order)
                .ToList();
        }

        public async Task<List<CirclingAroundTable>> GetCirclingAroundVersions(int clipId)
        {
            var versions = await _circlingAroundRepo.GetAllAsync();
            return versions
                .Where(v => v.ClipTableId == clipId)
                .OrderBy(v => v.Order)
                .ToList();
        }

        public async Task UpdateTrackFollowingData(TrackFollowingTable data)
        {
            // An Id of 0 is treated as a row not yet saved and is inserted. Any other value is
            // sent as an update of the existing row.
            if (data.Id == 0)
            {
                await _trackFollowingRepo.InsertAsync(data);
            }
            else
            {
                await _trackFollowingRepo.UpdateAsync(data);
            }
        }

        public async Task UpdatePtpData(PtpTable data)
        {
            // Same insert-or-update rule as UpdateTrackFollowingData: Id 0 means insert.
            if (data.Id == 0)
            {
                await _ptpRepo.InsertAsync(data);
            }
            else
            {
                await _ptpRepo.UpdateAsync(data);
            }
        }

        public async Task UpdateCirclingAroundData(CirclingAroundTable data)
        {
            // Same insert-or-update rule as UpdateTrackFollowingData: Id 0 means insert.
            if (data.Id == 0)
            {
                await _circlingAroundRepo.InsertAsync(data);
            }
            else
            {
                await _circlingAroundRepo.UpdateAsync(data);
            }
        }

        /// <summary>
        /// Deletes all content associated with an event (clips, tracks, placemarks, objects)
        /// </summary>
        public async Task DeleteEventContent(int eventId)
        {
            // Delete all clips for this event
            var clips = await GetClips(eventId);
            // Clip content goes first, then the clip row. Reversing the two calls would make
            // DeleteClipContent return early and skip the version rows.
            foreach (var clip in clips)
            {
                await DeleteClipContent(clip.Id);
                await _clipRepo.DeleteAsync(clip.Id);
            }

            // Delete all tracks for this event
            var tracks = await GetTracks(eventId);
            foreach (var track in tracks)
            {
                // DeleteTrack is used instead of a plain row delete so the track's points and the
                // clip entities pointing at it are removed as well.
                await DeleteTrack(track.Id);
            }

            // Delete all placemarks for this event
            var placemarks = await GetPlacemarks(eventId);
            foreach (var placemark in placemarks)
            {
                await _placemarkRepo.DeleteAsync(placemark.Id);
            }

            // Delete all objects for this event
            var objects = await GetObjects(eventId);
            foreach (var obj in objects)
            {
                await _objectRepo.DeleteAsync(obj.Id);
            }
        }

        /// <summary>
        /// Deletes all content associated with a specific clip (versions and entities)
        /// </summary>
        private async Task DeleteClipContent(int clipId)
        {
            // Delete all clip entities
            var entities = await GetClipEntities(clipId);
            // Clip entities are removed before the existence check, so they are cleared even when
            // the clip row is already missing.
            foreach (var entity in entities)
            {
                await _clipEntityRepo.DeleteAsync(entity.Id);
            }

            // Check that the clip still exists
            var clips = await _clipRepo.GetAllAsync();
            // Reads the whole clip table to test for one id. A missing clip yields null here.
            var clip = clips.FirstOrDefault(c => c.Id == clipId);

            // Versions are only removed while the clip row still exists. Callers must therefore
            // run this before deleting the clip row itself, as DeleteClip and DeleteEventContent
            // do. If the clip row is already gone, its version rows are left in place.
            if (clip == null)
            {
                return; // Clip might already be deleted
            }

            // Delete versions of every type for this clip
            var trackFollowingVersions = (await _trackFollowingRepo.GetAllAsync())
                .Where(v => v.ClipTableId == clipId);
            foreach (var version in trackFollowingVersions)
            {
                await _trackFollowingRepo.DeleteAsync(version.Id);
            }

            // Point-to-point versions are filtered by clip in memory after loading the full table.
            var ptpVersions = (await _ptpRepo.GetAllAsync())
                .Where(v => v.ClipTableId == clipId);
            foreach (var version in ptpVersions)
            {
                await _ptpRepo.DeleteAsync(version.Id);
            }

            // Circling-around versions are filtered by clip in memory after loading the full
            // table.
            var circlingAroundVersions = (await _circlingAroundRepo.GetAllAsync())
                .Where(v => v.ClipTableId == clipId);
            foreach (var version in circlingAroundVersions)
            {
                await _circlingAroundRepo.DeleteAsync(version.Id);
            }
        }

        /// <summary>
        /// Deletes a version of a clip by its ID and type
        /// </summary>
        /// <param name="versionId">ID of the version to delete</param>
        /// <param name="clipType">Type of version to delete</param>
        public async Task DeleteVersion(int versionId, ClipType clipType)
        {
            // The ClipType selects which version table the id belongs to. The same id number can
            // exist in each of the three tables.
            switch (clipType)
            {
                case ClipType.TrackFollowing:
                    await _trackFollowingRepo.DeleteAsync(versionId);
                    break;
                case ClipType.PointToPoint:
                    await _ptpRepo.DeleteAsync(versionId);
                    break;
                case ClipType.CirclingAround:
                    await _circlingAroundRepo.DeleteAsync(versionId);
                    break;
                default:
                    // Any ClipType value outside the three handled cases throws, and nothing is
                    // deleted.
                    throw new ArgumentException($"Unknown version type: {clipType}");
            }
        }

        #endregion

        #region Version CRUD Helpers

        /// <summary>
        /// Adds a new circling around version
        /// </summary>
        public async Task AddCirclingAroundVersion(CirclingAroundTable version)
        {
            await _circlingAroundRepo.InsertAsync(version);
        }

        /// <summary>
        /// Adds a new track following version
        /// </summary>
        public async Task AddTrackFollowingVersion(TrackFollowingTable version)
        {
            await _trackFollowingRepo.InsertAsync(version);
        }

        /// <summary>
        /// Adds a new point to point version
        /// </summary>
        public async Task AddPointToPointVersion(PtpTable version)
        {
            await _ptpRepo.InsertAsync(version);
        }

        /// <summary>
        /// Updates an existing circling around version
        /// </summary>
        public async Task UpdateCirclingAroundVersion(CirclingAroundTable version)
        {
            await _circlingAroundRepo.UpdateAsync(version);
        }

        /// <summary>
        /// Updates an existing track following version
        /// </summary>
        public async Task UpdateTrackFollowingVersion(TrackFollowingTable version)
        {
            await _trackFollowingRepo.UpdateAsync(version);
        }

        /// <summary>
        /// Updates an existing point to point version
        /// </summary>
        public async Task UpdatePointToPointVersion(PtpTable version)
        {
            await _ptpRepo.UpdateAsync(version);
        }

        /// <summary>
        /// Deletes all clip entities for a given entity from all clips
        /// </summary>
        /// <param name="entityId">The entity ID</param>
        /// <param name="entityType">The entity type</param>
        private async Task DeleteEntityFromAllClips(int entityId, string entityType = null)
        {
            // Find all clip entities for this entity
            var query = _clipEntityRepo.Table.Where(ce => ce.EntityId == entityId);

            // Filter by entity type if provided
            if (!string.IsNullOrEmpty(entityType))
            {
                // A null or empty entityType adds no type filter, so every clip entity with this
                // EntityId is removed, whatever its type.
                query = query.Where(ce => ce.EntityType == entityType);
            }

            // This filter runs as a database query on the table, unlike the Get* readers, which
            // load the whole table and filter in memory.
            var clipEntities = await query.ToListAsync();

            // Delete each found clip entity
            foreach (var clipEntity in clipEntities)
            {
                await _clipEntityRepo.DeleteAsync(clipEntity.Id);
            }
        }

        #endregion
    }
}
