/*
 * Keeps scene objects for event entities in step with the workspace, event and clip controllers,
 * whose events drive it once Init has wired them. Entity contexts arrive as lists, are grouped by
 * event and context type, built by a builder chosen by type, and stored in a two-level map.
 * Opening an event shows all its objects at full alpha. Opening a clip shows only what the clip
 * marks visible, and hidden entities are drawn dimmed while the flashlight flag is on. Starting
 * recording or playback saves and clears the selection and flashlight state, and ending it
 * restores them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

// Handles all entity-related actions (event entities creation, visibility, selection, e.t.c.)
public class SceneEntitiesController : MonoBehaviour
{
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private RecorderController _recorderController;
    
    [SerializeField] PlacemarkObjectBuilder _markersBuilder;
    [SerializeField] TrackObjectBuilder _trackBuilder;

    /// <summary>
    /// The outer key is the event table id. The inner key pairs the entity table id with the
    /// context's runtime type, so a placemark and a track that share id 7 in event 3 stay apart, as
    /// SceneEntities[3][(7, typeof(TrackContext))] and SceneEntities[3][(7,
    /// typeof(PlacemarkContext))].
    /// </summary>
    internal Dictionary<int, Dictionary<(int, Type), SceneEntity>> SceneEntities;
    /// <summary>
    /// Raised with the newly selected object, or with null each time DeselectAllObjects runs.
    /// </summary>
    internal Action<SceneObject> OnSceneObjectSelected;

    private WorkspaceController _workspaceController;
    private EventController _eventController;
    private ClipController _clipController;
    private Dictionary<Type, ObjectBuilder> _buildersMap;
    /// <summary>
    /// Read by the visibility methods: while true, hidden clip entities stay active at 0.3 alpha
    /// instead of being deactivated.
    /// </summary>
    private bool _isFlashlightEnabled;
    /// <summary>
    /// Saved when recording starts, so the flashlight can be switched back on when recording ends.
    /// </summary>
    private bool _wasFlashlightEnabledBeforeRecording;
    /// <summary>
    /// Saved when the playback event reports false, so a later true can switch the flashlight back
    /// on.
    /// </summary>
    private bool _wasFlashlightEnabledBeforePlaying;
    private SceneObject _currentlySelectedObject;
    /// <summary>
    /// Selection saved at recording start and restored, if still active, when recording ends.
    /// </summary>
    private SceneObject _selectedObjectBeforeRecording;
    /// <summary>
    /// Target for scene clicks. Opening a clip sets it to the clip controller's handler and opening
    /// an event sets it to the event controller's. It stays null until either happens, and clicks
    /// are ignored until then.
    /// </summary>
    private Action<IEntityContext> _currentSelectionHandler;
    /// <summary>
    /// The lambda handlers are kept in fields so UnsubscribeEvents can remove the same delegates it
    /// added.
    /// </summary>
    private Action _clipDataChangedHandler;
    private Action<bool> _playbackEnabledHandler;
    private Action<bool> _recordingEnabledHandler;
    /// <summary>
    /// Entity contexts that are hidden but drawn dimmed because the flashlight is on. Opening an
    /// event or a workspace clears it.
    /// </summary>
    private Dictionary<IEntityClipContext, bool> _flashlightAffectedEntities = new Dictionary<IEntityClipContext, bool>();

    public ClipContext CurrentClip => _clipController?.GetCurrentClipContext;
    public EventContext CurrentEvent => _eventController?.GetCurrentEventContext;
    
    #region Initialization

    /// <summary>
    /// Must run before anything else: it builds both maps and then subscribes. OnEnable only
    /// resubscribes once _clipController has been set here.
    /// </summary>
    public void Init(WorkspaceController workspaceController, EventController eventController, ClipController clipController)
    {
        _workspaceController = workspaceController;
        _eventController = eventController;
        _clipController = clipController;
        SceneEntities = new Dictionary<int, Dictionary<(int, Type), SceneEntity>>();

        // Only PlacemarkContext and TrackContext have builders, so CreateEntitiesBatch skips
        // contexts of any other type.
        _buildersMap = new Dictionary<Type, ObjectBuilder>
        {
            { typeof(PlacemarkContext), _markersBuilder },
            { typeof(TrackContext), _trackBuilder },
        };

        SubscribeEvents();
    }

    private void SubscribeEvents()
    {
        _clipController.OnClipOpened += OnClipOpened;
        _clipController.OnQuitButtonClicked += OnClipClosed;
        _clipController.OnEntityVisibilityChanged += UpdateEntityVisibility;
        _clipController.OnFlashlightChanged += SetFlashlightState;
        // Reapplies the stored flashlight flag, so a changed clip redraws its visibility with the
        // current setting.
        _clipController.OnClipDataChanged += _clipDataChangedHandler = () => SetFlashlightState(_isFlashlightEnabled);
        _clipController.OnEntityUISelected += SelectEntityOnScene;

        _eventController.OnEventOpened += OnEventOpened;
        _eventController.OnEntitiesCreated += CreateEntities;
        _eventController.OnEntityDeleted += DeleteEntity;
        _eventController.OnEntityUISelected += SelectEntityOnScene;

        _workspaceController.OnEventRemoved += DeleteEventEntities;
        _workspaceController.OnWorkspaceOpened += HandleWorkspaceOpened;

        // A false signal remembers the flashlight flag and turns it off. A later true signal turns
        // it back on only if it was on before and is off now. UpdateCursor makes the selected
        // object's highlight follow the same signal.
        videoPlayer.OnPlaybackEnabled += _playbackEnabledHandler = (enable) =>
        {
            UpdateCursor(enable);
            
            if (!enable)
            {
                _wasFlashlightEnabledBeforePlaying = _isFlashlightEnabled;
                if (_isFlashlightEnabled)
                {
                    SetFlashlightState(false);
                }
            }
            else
            {
                if (_wasFlashlightEnabledBeforePlaying && !_isFlashlightEnabled)
                {
                    SetFlashlightState(true);
                }
            }
                
        };

        // On start, the selection and flashlight state are saved and then cleared. On stop, both
        // are restored.
        _recorderController.OnRecordingEnable += _recordingEnabledHandler = (isEnable) =>
        {
            if (isEnable)
            {
                _selectedObjectBeforeRecording = _currentlySelectedObject;

                if (_currentlySelectedObject != null )
                {
                    if (_currentlySelectedObject is ISelectableObject selectableCheck)
                    {
                        selectableCheck.Deselect();
                        // The current selection is cleared only when the object is an
                        // ISelectableObject. A non-selectable object stays recorded as current.
                        _currentlySelectedObject = null;
                    }
                }
                
                _wasFlashlightEnabledBeforeRecording = _isFlashlightEnabled;
                if (_isFlashlightEnabled)
                {
                    SetFlashlightState(false);
                }
            }
            else
            {
                // The saved object is restored only if it still exists and is active in the
                // hierarchy. A selection that was hidden in the meantime is dropped.
                if (_selectedObjectBeforeRecording != null && _selectedObjectBeforeRecording.gameObject.activeInHierarchy)
                {
                    if (_selectedObjectBeforeRecording is ISelectableObject selectable)
                    {
                        selectable.Select();
                        _currentlySelectedObject = _selectedObjectBeforeRecording;
                        OnSceneObjectSelected?.Invoke(_currentlySelectedObject);
                    }
                }
                
                _selectedObjectBeforeRecording = null;

                if (_wasFlashlightEnabledBeforeRecording && !_isFlashlightEnabled)
                {
                    SetFlashlightState(true);
                }
                
                // Reset so that the next recording start records a fresh value.
                _wasFlashlightEnabledBeforeRecording = false;
            }
        };
    }

    /// <summary>
    /// The first OnEnable comes before Init; after Init, enabling again subscribes what OnDisable
    /// removed.
    /// </summary>
    private void OnEnable()
    {
        if (_clipController != null)
            SubscribeEvents();
    }

    private void OnDisable()
    {
        UnsubscribeEvents();
    }
    
    /// <summary>
    /// Toggles the highlight of the current selection without changing which object is selected. It
    /// does nothing when nothing is selected or the object lacks an ISelectableObject component.
    /// </summary>
    private void UpdateCursor(bool isEnable)
    {
        if (_currentlySelectedObject == null) 
            return;

        if (!_currentlySelectedObject.TryGetComponent<ISelectableObject>(out var selectable))
            return;

        
        if (isEnable)
            selectable.Select();
        else
            selectable.Deselect();
    }

    /// <summary>
    /// Mirrors SubscribeEvents one for one, using the stored lambda fields for the handlers that
    /// were created inline.
    /// </summary>
    private void UnsubscribeEvents()
    {
        _clipController.OnClipOpened -= OnClipOpened;
        _clipController.OnQuitButtonClicked -= OnClipClosed;
        _clipController.OnEntityVisibilityChanged -= UpdateEntityVisibility;
        _clipController.OnFlashlightChanged -= SetFlashlightState;
        _clipController.OnClipDataChanged -= _clipDataChangedHandler;
        _clipController.OnEntityUISelected -= SelectEntityOnScene;
        
        _eventController.OnEventOpened -= OnEventOpened;
        _eventController.OnEntitiesCreated -= CreateEntities;
        _eventController.OnEntityDeleted -= DeleteEntity;
        _eventController.OnEntityUISelected -= SelectEntityOnScene;

        _workspaceController.OnEventRemoved -= DeleteEventEntities;
        _workspaceController.OnWorkspaceOpened -= HandleWorkspaceOpened;

        videoPlayer.OnPlaybackEnabled -= _playbackEnabledHandler;
        _recorderController.OnRecordingEnable -= _recordingEnabledHandler;
    }
    #endregion

    #region Entities

    /// <summary>
    /// Shows every object of the opened event at full alpha whatever any clip says. The dimmed set
    /// is emptied because no clip visibility rules apply now.
    /// </summary>
    private void ActivateEventEntities(EventContext context)
    {
        int eventID = context.EventTable.Id;

        if (!SceneEntities.TryGetValue(eventID, out Dictionary<(int, Type), SceneEntity> eventEntities))
            return;

        foreach (SceneEntity entity in eventEntities.Values)
        {
            SetEntityActive(entity, true);
            SetEntityAlpha(entity, 1f);
        }

        _flashlightAffectedEntities.Clear();
    }

    /// <summary>
    /// Only IEntityClipContext items are built. Grouping by (event table id, type) sends each batch
    /// to one builder and one event dictionary. Batches are awaited one after another, but this
    /// async void method returns to the event raiser at its first await.
    /// </summary>
    private async void CreateEntities(List<IEntityContext> contexts)
    {
        if (contexts == null || contexts.Count == 0) 
            return;

        var clipContexts = contexts.OfType<IEntityClipContext>().ToList();

        if (clipContexts.Count == 0) return;

        var grouped = clipContexts.GroupBy(ctx => (ctx.Table.EventTableId, ctx.GetType()));

        foreach (var group in grouped)
        {
            await CreateEntitiesBatch(group.Key, group.ToList());
        }
    }

    private async Task CreateEntitiesBatch((int, Type) key, List<IEntityClipContext> contexts)
    {
        if (!_buildersMap.TryGetValue(key.Item2, out ObjectBuilder builder)) 
            return;
        
        if (!SceneEntities.TryGetValue(key.Item1, out var eventEntities))
        {
            eventEntities = new Dictionary<(int, Type), SceneEntity>();
            SceneEntities[key.Item1] = eventEntities;
        }

        // Contexts whose (Id, type) key already exists in the event are skipped, so a repeated
        // creation event builds no duplicates. A batch made only of duplicates stops here.
        var newContexts = contexts.Where(ctx => !eventEntities.ContainsKey((ctx.Table.Id, ctx.GetType()))).ToList();
        if (newContexts.Count == 0) return;

        var objects = await builder.HandleEntitiesBatchCreated(newContexts.Cast<IEntityContext>().ToList());

        // Objects are paired with contexts by index, so the builder must return one object per
        // context, in the same order. If the result is null or the counts differ, nothing from
        // this batch is registered.
        if (objects == null || objects.Count != newContexts.Count)
            return;
        for (int i = 0; i < newContexts.Count; i++)
        {
            var ctx = newContexts[i];
            var obj = objects[i];
            var id = (ctx.Table.Id, ctx.GetType());

            // Objects that carry a SceneObject get their context and report clicks to
            // OnSceneObjectClicked. Other objects are stored but give no clicks through here.
            if (obj.TryGetComponent<SceneObject>(out var sceneObject))
            {
                sceneObject.Init(ctx);
                sceneObject.OnClicked += OnSceneObjectClicked;
            }

            eventEntities[id] = new SceneEntity
            {
                Context = ctx,
                GameObject = obj
            };
        }
    }

    /// <summary>
    /// Destroys and forgets one entity, and drops the event's dictionary once its last entity is
    /// gone. Unknown event or entity ids are ignored.
    /// </summary>
    private void DeleteEntity(IEntityContext context)
    {
        var eventID = context.Table.EventTableId;
        (int, Type) id = (context.Table.Id, context.GetType());

        if (!SceneEntities.TryGetValue(eventID, out var eventEntities))
            return;

        if (!eventEntities.TryGetValue(id, out var entityData))
            return;

        UnityEngine.Object.Destroy(entityData.GameObject);
        eventEntities.Remove(id);
        _flashlightAffectedEntities.Remove(entityData.Context);
        if (eventEntities.Count == 0)
        {
            SceneEntities.Remove(eventID);
        }
    }

    /// <summary>
    /// Destroys every object of a removed event, removes each from the dimmed set, and then drops
    /// the event's whole dictionary.
    /// </summary>
    private void DeleteEventEntities(int eventId)
    {
        if (SceneEntities.TryGetValue(eventId, out Dictionary<(int, Type), SceneEntity> eventEntities))
        {
            foreach (SceneEntity entity in eventEntities.Values)
            {
                UnityEngine.Object.Destroy(entity.GameObject);
                _flashlightAffectedEntities.Remove(entity.Context);
            }
            SceneEntities.Remove(eventId);
        }
    }
    #endregion

    #region Clips

    /// <summary>
    /// Clears the selection first so no highlight carries over from the previous view, then routes
    /// clicks to the clip controller and applies the clip's visibility.
    /// </summary>
    private void OnClipOpened(ClipContext context)
    {
        DeselectAllObjects();
        _currentSelectionHandler = _clipController.HandleSelected;

        UpdateVisibleObjects(context);

        // Ignore track lines rendering during 'track following' clip
        if (context.Type == ClipType.TrackFollowing)
        {
            SetTrackLinesEnabled(context, false);
        }
    }

    /// <summary>
    /// Reads the clip controller's current clip when quit is clicked and turns track lines back on
    /// only for a track-following clip, undoing what OnClipOpened did.
    /// </summary>
    private void OnClipClosed()
    {
        var currentClip = _clipController.GetCurrentClipContext;
        
        if (currentClip != null && currentClip.Type == ClipType.TrackFollowing)
        {
            SetTrackLinesEnabled(currentClip, true);
        }
    }

    /// <summary>
    /// Only the LineRenderer on the entity's own GameObject is toggled. The object's active state
    /// is left as it is.
    /// </summary>
    private void SetTrackLinesEnabled(ClipContext context, bool enabled)
    {
        int eventId = context.Table.EventTableId;
        if (!SceneEntities.TryGetValue(eventId, out var eventEntities))
            return;

        foreach (TrackContext track in context.Entities.OfType<TrackContext>())
        {
            if (eventEntities.TryGetValue((track.Table.Id, track.GetType()), out SceneEntity entityData))
            {
                if (entityData.GameObject != null)
                {
                    LineRenderer lineRenderer = entityData.GameObject.GetComponent<LineRenderer>();
                    if (lineRenderer != null)
                    {
                        lineRenderer.enabled = enabled;
                    }
                }
            }
        }
    }

    #endregion
    
    #region Events

    private void OnEventOpened(EventContext context)
    {
        DeselectAllObjects();
        // Clicks on scene objects now go to the event controller instead of the clip controller.
        _currentSelectionHandler = _eventController.HandleSelected;

        ActivateEventEntities(context);
    }

    #endregion

    /// <summary>
    /// Applies a clip's visibility to the objects of its event. Entities and keys are matched by
    /// (Id, type), and entities with no scene object are skipped.
    /// </summary>
    private void UpdateVisibleObjects(ClipContext context)
    {
        int eventID = context.Table.EventTableId;

        if (!SceneEntities.TryGetValue(eventID, out Dictionary<(int, Type), SceneEntity> eventEntities)) 
            return;

        // Update visibility for recorded entities
        foreach (IEntityClipContext entityContext in context.Entities.OfType<IEntityClipContext>())
        {
            if (eventEntities.TryGetValue((entityContext.Table.Id, entityContext.GetType()), out var entityData))
            {
                // For example, a hidden entity with the flashlight on stays active at alpha 0.3
                // and joins the dimmed set. With the flashlight off it is deactivated at alpha 0.
                // A visible entity is always active at alpha 1.
                bool shouldBeActive = entityContext.IsVisible || _isFlashlightEnabled && !entityContext.IsVisible;
                SetEntityActive(entityData, shouldBeActive);
                
                SetEntityAlpha(entityData, entityContext.IsVisible ? 1f : (_isFlashlightEnabled ? 0.3f : 0f));

                if (_isFlashlightEnabled && !entityContext.IsVisible)
                {
                    _flashlightAffectedEntities[entityContext] = true;
                }
                else
                {
                    _flashlightAffectedEntities.Remove(entityContext);
                }
            }
        }

        // Update visibility for key points
        foreach (IEntityClipContext keyContext in context.Keys.OfType<IEntityClipContext>())
        {
            if (eventEntities.TryGetValue((keyContext.Table.Id, keyContext.GetType()), out var entityData))
            {
                SetEntityActive(entityData, keyContext.IsVisible);
                SetEntityAlpha(entityData, keyContext.IsVisible ? 1f : 0f);
            }
        }
    }


    private void UpdateEntityVisibility(IEntityClipContext entity, bool isVisible)
    {
        if (SceneEntities.TryGetValue(entity.Table.EventTableId, out var eventEntities) &&
            eventEntities.TryGetValue((entity.Table.Id, entity.GetType()), out var entityData))
        {
            // Uses the same rule as UpdateVisibleObjects: a context found in the clip's Keys is
            // shown or hidden outright, and any other context can be dimmed by the flashlight.
            var isClipEntity = _clipController.GetCurrentClipContext.Keys.Contains(entity);
            
            if (!isClipEntity)
            {
                bool shouldBeActive = isVisible || _isFlashlightEnabled && !isVisible;
                SetEntityActive(entityData, shouldBeActive);
                SetEntityAlpha(entityData, isVisible ? 1f : (_isFlashlightEnabled ? 0.3f : 0f));
            }
            else
            {
                SetEntityActive(entityData, isVisible);
                SetEntityAlpha(entityData, isVisible ? 1f : 0f);
            }

            // The dimmed set is updated even for keys, though a hidden key is deactivated rather
            // than dimmed.
            if (isVisible)
            {
                _flashlightAffectedEntities.Remove(entity);
            }
            else
            {
                if (_isFlashlightEnabled)
                {
                    _flashlightAffectedEntities[entity] = true;
                }
            }
        }
    }

    /// <summary>
    /// The flag is stored even when no clip is open, so the next clip opened applies it through
    /// UpdateVisibleObjects.
    /// </summary>
    private void SetFlashlightState(bool isEnabled)
    {
        _isFlashlightEnabled = isEnabled;

        ClipContext clipContext = _clipController.GetCurrentClipContext;
        if (clipContext == null) return;
        
        UpdateVisibleObjects(clipContext);
    }

    private void SetEntityActive(SceneEntity entity, bool isActive)
    {
        if (entity.GameObject != null)
        {
            entity.GameObject.SetActive(isActive);
        }
    }

    /// <summary>
    /// Alpha reaches the object through SceneObject.ActivateFlashlightMode. Objects without a
    /// SceneObject keep their appearance.
    /// </summary>
    private void SetEntityAlpha(SceneEntity entity, float alpha)
    {
        if (entity.GameObject == null) 
            return;

        if (!entity.GameObject.TryGetComponent<SceneObject>(out var sceneObject))
            return;
        
        sceneObject.ActivateFlashlightMode(alpha);
    }
    
    /// <summary>
    /// Toggles selection: picking the selected object again clears it, and picking another object
    /// moves the selection. Both paths first deselect every object.
    /// </summary>
    private void SelectEntityOnScene(IEntityContext context)
    {
        int eventId = context.Table.EventTableId;
        if (!SceneEntities.TryGetValue(eventId, out var eventEntities))
            return;

        if (!eventEntities.TryGetValue((context.Table.Id, context.GetType()), out var entityData))
            return;

        if (!entityData.GameObject.TryGetComponent<ISelectableObject>(out var selectable))
            return;

        if (_currentlySelectedObject != null && _currentlySelectedObject.gameObject == entityData.GameObject)
        {
            // If the clicked entity is already selected, deselect it
            DeselectAllObjects();
            _currentlySelectedObject = null;
        }
        else
        {
            // Otherwise, select the clicked entity
            DeselectAllObjects();
            selectable.Select();
            // If the selectable component is not a SceneObject, the object is highlighted but not
            // recorded as current, and no selection event fires.
            _currentlySelectedObject = selectable as SceneObject;

            if (_currentlySelectedObject != null)
                OnSceneObjectSelected?.Invoke(_currentlySelectedObject);
        }
    }

    /// <summary>
    /// Announces an empty selection first, then calls Deselect on every selectable object in every
    /// event, not only the current one.
    /// </summary>
    private void DeselectAllObjects()
    {
        _currentlySelectedObject = null;
        OnSceneObjectSelected?.Invoke(null);

        foreach (var eventEntities in SceneEntities)
        {
            foreach (var entities in eventEntities.Value)
            {
                var entityObject = entities.Value.GameObject;
                if (entityObject != null && entityObject.TryGetComponent<ISelectableObject>(out var selectable))
                {
                    selectable.Deselect();
                }
            }
        }
    }
    
    private void OnSceneObjectClicked(IEntityContext context) 
    {
        _currentSelectionHandler?.Invoke(context);
    }

    /// <summary>
    /// A newly opened workspace starts with no selection and every entity object inactive at alpha
    /// 0 until an event or clip opens.
    /// </summary>
    private void HandleWorkspaceOpened(WorkspaceContext workspaceContext)
    {
        DeselectAllObjects();
        
        foreach (Dictionary<(int, Type), SceneEntity> eventEntities in SceneEntities.Values)
        {
            foreach (var entity in eventEntities.Values)
            {
                SetEntityActive(entity, false);
                SetEntityAlpha(entity, 0f);
            }
        }
        
        _flashlightAffectedEntities.Clear();
    }

    /// <summary>
    /// Returns objects for the current clip's entities and keys whose IsVisible is true.
    /// Flashlight-dimmed entities are therefore left out, and null objects are skipped. The list is
    /// empty when no clip is open or its event has no entities.
    /// </summary>
    public List<GameObject> GetVisibleSceneGameObjectsFromCurrentEvent()
    {
        ClipContext currentClip = _clipController.GetCurrentClipContext;
        
        if (currentClip == null)
            return new List<GameObject>();
        
        int eventID = currentClip.Table.EventTableId;

        if (!SceneEntities.TryGetValue(eventID, out var eventEntities))
            return new List<GameObject>();

        var visibleEntityContexts = currentClip.Entities
            .Concat(currentClip.Keys)
            .Where(e => e.IsVisible)
            .ToList();

        var result = new List<GameObject>();
        foreach (var entityContext in visibleEntityContexts)
        {
            if (eventEntities.TryGetValue((entityContext.Table.Id, entityContext.GetType()), out var entityData))
            {
                if (entityData.GameObject != null)
                    result.Add(entityData.GameObject);
            }
        }

        return result;
    }

    /// <summary>
    /// One stored entity: the clip context it was built from and the scene object created for it.
    /// </summary>
    internal class SceneEntity
    {
        public IEntityClipContext Context;
        public GameObject GameObject;
    }
}
