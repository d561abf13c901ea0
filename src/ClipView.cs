/*
 * Builds and keeps the clip panel: one list of entity rows, one of key rows and one of version
 * rows, each row a prefab instance mapped back to the context object it shows. BuildNewClipPanel
 * rebuilds every row from a ClipContext, and the Create, Move and Remove methods then keep the
 * rows in step with later changes. User actions on rows, buttons, the flashlight toggle and
 * drag-and-drop between the two drop containers leave only as C# events carrying the matching
 * context; the shown code only reads the contexts. Selection comes back in through
 * SubscribeToController, which highlights the row found by table id and context type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Esri.ArcGISMapsSDK.Components;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Manages the UI of the clip panel, including the title, icon, and container for the event list.
/// </summary>
public class ClipView : MonoBehaviour
{
    /// <summary>
    /// Version editor whose OnEdited is currently forwarded; SetCurrentVersionView swaps it so that
    /// at most one view is subscribed at a time.
    /// </summary>
    private IVersionView _currentVersionView;
    [SerializeField]
    private TextMeshProUGUI clipTypeTxt;
    [SerializeField]
    private TextMeshProUGUI eventNameTxt;
    [SerializeField]
    private EditableText clipNameEditable;
    [SerializeField]
    private Image clipTypeIcon;
    [SerializeField]
    private Sprite CirclingAroundIcon;
    [SerializeField] 
    private Sprite PointToPointIcon;
    [SerializeField]
    private Sprite TrackFollowingIcon;
    [SerializeField]
    private Sprite flashlightOnIcon;
    [SerializeField]
    private Sprite flashlightOffIcon;
    [SerializeField]
    private Image flashlightIconImage;
    [SerializeField]
    private Transform entitiesContainer;
    [SerializeField]
    private Transform keysContainer;
    [SerializeField]
    private Transform versionsContainer;
    [SerializeField]
    private GameObject entityPrefab;
    [SerializeField]
    private GameObject versionPrefab;
    [SerializeField]
    private Button computeButton;
    [SerializeField]
    private Button computeAndPlayButton;
    [SerializeField]
    private Button quitButton;
    [SerializeField]
    private Toggle flashlightToggle;
    [SerializeField]
    internal CirclingAroundView CirclingAroundView;
    [SerializeField]
    internal PointToPointView PointToPointView;
    [SerializeField] 
    internal TrackFollowingView TrackFollowingView;
    [SerializeField]
    private ProcessingSettingsContainer settingsContainer;
    [SerializeField]
    private VideoPlayer videoPlayer;

    public event Action OnComputeButtonClicked;
    public event Action<bool> OnVersionsExist;
    public event Action OnQuitButtonClicked;
    public event Action<bool> OnFlashlightChanged;
    public event Action OnComputeAndPlayButtonClicked;
    public event Action<IEntityContext> OnEntityUISelected;
    public event Action<IEntityContext> OnEntityUIDoubleClicked;
    public event Action OnVersionViewEdited;
    public event Action<IVersionContext> OnVersionUIClicked;
    public event Action<IVersionContext> OnVersionUIDeleted;
    public event Action OnVersionUiDeselected;
    /// <summary>
    /// Arguments are the dragged context, its old sibling index and its new one within the same
    /// container.
    /// </summary>
    public event Action<IEntityClipContext, int, int> OnEntityUIDropped;
    public event Action<IKeyContext, int, int> OnKeyUIDropped;
    /// <summary>
    /// Arguments are the dragged context and its sibling index in the container it was dropped
    /// into.
    /// </summary>
    public event Action<IEntityClipContext, int> OnEntityUIDroppedToKeys;
    public event Action<IKeyContext, int> OnKeyUIDroppedToEntities;
    public event Action<string> OnClipNameChanged;

    public event Action<IEntityClipContext, bool> OnEntityVisibilityChanged;
    public event Action<IKeyContext, SegmentType> OnKeySegmentTypeChanged;

    /// <summary>
    /// Maps each context to the row that shows it; a row moves between this map and _keyMap when it
    /// is dragged across containers.
    /// </summary>
    private readonly Dictionary<IEntityClipContext, EntityStringInfo> _entityMap = new();
    private readonly Dictionary<IKeyContext, EntityStringInfo> _keyMap = new();
    private readonly Dictionary<IVersionContext, VersionStringInfo> _versionMap = new();
    /// <summary>
    /// Lookup by (table id, runtime context type), used when the controller reports a selection and
    /// only the context is known; the type keeps an entity and a key from the same table apart.
    /// </summary>
    private readonly Dictionary<(int, Type), EntityStringInfo> _entityUIMap = new();
    private VersionStringInfo _highlightedVersion;
    private EntityStringInfo _highlightedEntity;
    private EntityStringInfo _highlightedKey;
    private ClipType _currentClipType;
    private TargetScroll targetScroll = new();

    public Transform EntitiesContainer => entitiesContainer;
    public Transform KeysContainer => keysContainer;

    /// <summary>
    /// Row selected through HighlightOnly; it is the target of the V shortcut and is set to null
    /// when the same row is selected again.
    /// </summary>
    private EntityStringInfo _highlightedItem;
    public EntityStringInfo GetHighlightedItem()
    {
        return _highlightedItem;
    }
    #region Unity Functions
    /// <summary>
    /// Wires the panel's own controls to the public events. SetupContainer must run before any row
    /// is dragged, because every drop handler reads the DropContainer component it adds.
    /// </summary>
    private void Awake()
    {
        quitButton.onClick.AddListener(() => OnQuitButtonClicked?.Invoke());
        flashlightToggle.onValueChanged.AddListener(OnFlashlightToggleChanged);
        flashlightToggle.onValueChanged.AddListener(value => OnFlashlightChanged?.Invoke(value));
        SetupContainer(entitiesContainer, DropContainer.ContainerType.Entities);
        SetupContainer(keysContainer, DropContainer.ContainerType.Keys);
        computeButton.onClick.AddListener(() => OnComputeButtonClicked?.Invoke());
        computeAndPlayButton.onClick.AddListener(() => OnComputeAndPlayButtonClicked?.Invoke());
        clipNameEditable.OnNameChanged += newName => OnClipNameChanged?.Invoke(newName);
    }

    private void Update()
    {
        // Keyboard shortcuts are read every frame, except while a text field of the panel has the
        // focus, so typing S or V into it does not fire them.
        if (GetComponentsInChildren<TMP_InputField>().Any(field => field.isFocused))
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.S))
        {
            // Flipping the toggle rather than calling the handler directly makes the toggle's
            // listeners run, so the icon and the flashlight event follow the shortcut.
            flashlightToggle.isOn = !flashlightToggle.isOn;
        }
        if(Input.GetKeyDown(KeyCode.V))
        {
            ToggleVisibilityOfHighlightedItem();
        }
    }

    /// <summary>
    /// Flips the row's visibility in the UI first, then looks up which context owns that row and
    /// reports it. Entities are searched before keys, and nothing is reported if the row is in
    /// neither map.
    /// </summary>
    void ToggleVisibilityOfHighlightedItem()
    {
        if (_highlightedItem == null)
        {
            return;
        }
        bool isVisible = !_highlightedItem.IsVisible;
        _highlightedItem.SetVisible(isVisible);
        foreach (var kvp in _entityMap)
        {
            if (kvp.Value == _highlightedItem)
            {
                OnEntityVisibilityChanged?.Invoke(kvp.Key, isVisible);
                return;
            }
        }

        foreach (var kvp in _keyMap)
        {
            if (kvp.Value == _highlightedItem)
            {
                OnEntityVisibilityChanged?.Invoke(kvp.Key, isVisible);
                return;
            }
        }
    }

    #endregion

    #region Public Functions
    /// <summary>
    /// Rebuilds the whole panel for a clip. The clip type is stored first because MoveEntityToKeys
    /// reads it later. ApplySegmentRules must follow CreateUIElements, since CreateKeyUI turns
    /// segment buttons on and the rule then turns them off for point-to-point. A clip type outside
    /// the three cases leaves the previous title and icon in place.
    /// </summary>
    public void BuildNewClipPanel(ClipContext clipContext, bool startEditing)
    {
        _currentClipType = clipContext.Type;
        CreateUIElements(clipContext);
        OnVersionsExist?.Invoke(clipContext.Versions.Count > 0);
            
        eventNameTxt.text = clipContext.EventTable.Name;
        clipNameEditable.SetText(clipContext.Table.Name);

        switch (clipContext.Type)
        {
            case ClipType.CirclingAround:
                clipTypeTxt.text = "Circling Around";
                clipTypeIcon.sprite = CirclingAroundIcon;
                break;
            case ClipType.PointToPoint:
                clipTypeTxt.text = "Point To Point";
                clipTypeIcon.sprite = PointToPointIcon;
                break;
            case ClipType.TrackFollowing:
                clipTypeTxt.text = "Track Following";
                clipTypeIcon.sprite = TrackFollowingIcon;
                break;
        }
        
        ApplySegmentRules(clipContext);
        // Editing mode additionally switches the flashlight on and puts the clip name into edit
        // mode.
        if (!startEditing)
        {
            return;
        }
        flashlightToggle.isOn = true;
        clipNameEditable.StartEditing();
    }

    /// <summary>
    /// Point-to-point clips get no segment buttons on any row; other types keep what the Create
    /// methods set (off for entities, on for keys).
    /// </summary>
    private void ApplySegmentRules(ClipContext clipContext)
    {
        if (clipContext.Type != ClipType.PointToPoint)
        {
            return;
        }

        // Disable all segment buttons for point-to-point
        foreach (EntityStringInfo ui in _entityMap.Values)
        {
            ui.EnableSegmentButton(false);
        }

        foreach (EntityStringInfo ui in _keyMap.Values)
        {
            ui.EnableSegmentButton(false);
        }
    }
    
    /// <summary>
    /// Destroys every row and empties all four maps, so that rows from a previous clip can't be
    /// reached through stale context keys.
    /// </summary>
    private void ClearAll()
    {
        foreach (var kvp in _entityMap)
        {
            Destroy(kvp.Value.gameObject);
        }
        
        foreach (var kvp in _keyMap)
        {
            Destroy(kvp.Value.gameObject);
        }
        
        foreach (var kvp in _versionMap)
        {
            Destroy(kvp.Value.gameObject);
        }

        _entityMap.Clear();
        _keyMap.Clear();
        _versionMap.Clear();
        _entityUIMap.Clear();

        _highlightedVersion = null;
        _highlightedEntity = null;
        _highlightedKey = null;
    }
    
    private void CreateUIElements(ClipContext clipContext)
    {
        ClearAll();

        // Create entities
        foreach (var entity in clipContext.Entities)
        {
            CreateEntityUI(entity);
        }

        // Create keys
        foreach (var key in clipContext.Keys)
        {
            CreateKeyUI(key);
        }

        // Create versions
        foreach (var version in clipContext.Versions)
        {
            CreateVersionUI(version);
        }
    }
    
    /// <summary>
    /// Tags a container with its DropContainer type, which the drop handlers compare to tell a
    /// reorder from a move. The fully transparent Image gives the container a Graphic, so UI
    /// pointer raycasts can hit it even over empty space.
    /// </summary>
    private void SetupContainer(Transform container, DropContainer.ContainerType type)
    {
        var dropContainer = container.gameObject.AddComponent<DropContainer>();
        dropContainer.containerType = type;

        if (!container.TryGetComponent<RectTransform>(out var _))
        {
            container.gameObject.AddComponent<RectTransform>();
        }
        if (!container.TryGetComponent<Image>(out var _))
        {
            Image image = container.gameObject.AddComponent<Image>();
            image.color = new Color(0,0,0,0);
        }
    }
    
    /// <summary>
    /// Adds an entity row. Selection, double click and visibility changes are reported with this
    /// entity; the segment-type callback is null because entities have no segments.
    /// </summary>
    public void CreateEntityUI(IEntityClipContext entity)
    {
        var entityUI = Instantiate(entityPrefab, entitiesContainer);
        EntityStringInfo entityInfoComponent = entityUI.GetComponent<EntityStringInfo>();

        entityInfoComponent.Init(
            entity.Table,
            () => OnEntityUISelected?.Invoke(entity),
            () => OnEntityUIDoubleClicked?.Invoke(entity),
            null,
            isVisible => OnEntityVisibilityChanged?.Invoke(entity, isVisible),
            null,
            entity.IsVisible
        );

        // Set up the item drop callback.
        entityUI.GetComponent<UIDragReorderItem>().OnItemDropped += (dragItem, oldParent, newParent, oldIndex, newIndex) =>
        {
            DropContainer oldParentContainer = oldParent.GetComponent<DropContainer>();
            DropContainer newParentContainer = newParent.GetComponent<DropContainer>();
            // An entity may move to the keys list only if the same object also implements
            // IKeyContext.
            bool isKey = entity is IKeyContext;
            
            if (oldParentContainer == newParentContainer && newParentContainer.containerType == DropContainer.ContainerType.Entities)
            {
                OnEntityUIDropped?.Invoke(entity, oldIndex, newIndex);
            }
            else if (newParentContainer.containerType == DropContainer.ContainerType.Keys && isKey)
            {
                OnEntityUIDroppedToKeys?.Invoke(entity, newIndex);
            }
            else
            {
                // Any other drop is undone by putting the row back at its old parent and index, so
                // the UI does not drift from the model.
                dragItem.transform.SetParent(oldParent);
                dragItem.transform.SetSiblingIndex(oldIndex);
            }
        };
        
        _entityMap[entity] = entityInfoComponent;
        // For a given table id and type a later row replaces the earlier one in this lookup.
        _entityUIMap[(entity.Table.Id, entity.GetType())] = entityInfoComponent;
        entityInfoComponent.EnableSegmentButton(false);
    }
    
    /// <summary>
    /// Adds a key row; unlike entity rows it reports segment-type changes and starts with its
    /// segment button on.
    /// </summary>
    public void CreateKeyUI(IKeyContext key)
    {
        var entityUI = Instantiate(entityPrefab, keysContainer);
        EntityStringInfo entityInfoComponent = entityUI.GetComponent<EntityStringInfo>();

        entityInfoComponent.Init(
            key.Table,
            () => OnEntityUISelected?.Invoke(key),
            () => OnEntityUIDoubleClicked?.Invoke(key),
            null,
            isVisible => OnEntityVisibilityChanged?.Invoke(key, isVisible),
            segmentType => OnKeySegmentTypeChanged?.Invoke(key, segmentType),
            key.IsVisible,
            key.SegmentType
        );

        // Set up the item drop callback.
        entityUI.GetComponent<UIDragReorderItem>().OnItemDropped += (dragItem, oldParent, newParent, oldIndex, newIndex) =>
        {
            // If dropped within keys container, fire key reordering event
            if (oldParent.GetComponent<DropContainer>() == newParent.GetComponent<DropContainer>() &&
                newParent.GetComponent<DropContainer>().containerType == DropContainer.ContainerType.Keys)
            {
                OnKeyUIDropped?.Invoke(key, oldIndex, newIndex);
            }
            else // Moved to entities container
            {
                OnKeyUIDroppedToEntities?.Invoke(key, newIndex);
            }
        };
        
        _keyMap[key] = entityInfoComponent;
        _entityUIMap[(key.Table.Id, key.GetType())] = entityInfoComponent;
        entityInfoComponent.EnableSegmentButton(true);
    }

    /// <summary>
    /// Adds a version row, makes the editor matching the version's type the current view, and
    /// highlights the new row. OnVersionsExist(true) fires only when this row takes the count from
    /// zero to one.
    /// </summary>
    public void CreateVersionUI(IVersionContext version)
    {
        var versionUI = Instantiate(versionPrefab, versionsContainer);
        VersionStringInfo ui = versionUI.GetComponent<VersionStringInfo>();
        switch (version)
        {
            case TrackFollowingContext _:
                SetCurrentVersionView(TrackFollowingView);
                break;
            case PointToPointContext _:
                SetCurrentVersionView(PointToPointView);
                break;
            case CirclingAroundContext _:
                SetCurrentVersionView(CirclingAroundView);
                break;
        }
        ui.Init(
            version.Table, 
            version.Params,
            () => {
                OnVersionUIClicked?.Invoke(version);
                HighlightVersion(version);
            },
            () => {
                OnVersionUIDeleted?.Invoke(version);
                // Deleting the highlighted version also drops the highlight and detaches the
                // editor view.
                if (_highlightedVersion == ui)
                {
                    _highlightedVersion.SetHighlight(false);
                    _highlightedVersion = null;
                    SetCurrentVersionView(null);
                }
            }
        );
        _versionMap[version] = ui;
        HighlightVersion(version);
        if(_versionMap.Count == 1)
        {
            OnVersionsExist?.Invoke(true);
        }
    }
    
    /// <summary>
    /// Moves an existing entity row into the keys list at the given index without rebuilding it.
    /// Nothing happens if the entity is not an IKeyContext or has no row. The map key changes to
    /// the key context, and the drop handler is replaced so that later drops report the key instead
    /// of the entity.
    /// </summary>
    public void MoveEntityToKeys(IEntityClipContext entity, IKeyContext key, int index)
    {
        IKeyContext keyEntity = entity as IKeyContext;
        if (keyEntity == null)
        {
            return;
        }
        if (_entityMap.TryGetValue(entity, out var entityUI))
        {
            _entityMap.Remove(entity);
            _keyMap[key] = entityUI;

            entityUI.transform.SetParent(keysContainer);
            entityUI.transform.SetSiblingIndex(index);

            // Keeps the same segment rule as ApplySegmentRules for the current clip type.
            entityUI.EnableSegmentButton(_currentClipType != ClipType.PointToPoint);

            UIDragReorderItem dragHandler = entityUI.GetComponent<UIDragReorderItem>();
            dragHandler.ClearAndAddDropHandler((dragItem, oldParent, newParent, oldIndex, newIndex) =>
            {
                if (oldParent.GetComponent<DropContainer>() == newParent.GetComponent<DropContainer>() &&
                    newParent.GetComponent<DropContainer>().containerType == DropContainer.ContainerType.Keys)
                {
                    OnKeyUIDropped?.Invoke(key, oldIndex, newIndex);
                }
                else
                {
                    OnKeyUIDroppedToEntities?.Invoke(key, newIndex);
                }
            });
            
            entityUI.SetSegmentTypeChangedCallback(segmentType => OnKeySegmentTypeChanged?.Invoke(keyEntity, segmentType));
            ClearHighlightedVersion();
        }
    }
    
    /// <summary>
    /// Reverse of MoveEntityToKeys: the key row becomes an entity row, loses its segment button and
    /// callback, and its drop handler now reports the entity. A key without a row is ignored.
    /// </summary>
    public void MoveKeyToEntities(IKeyContext key, IEntityClipContext entity, int index)
    {
        if (_keyMap.TryGetValue(key, out var entityUI))
        {
            _keyMap.Remove(key);
            _entityMap[entity] = entityUI;

            entityUI.transform.SetParent(entitiesContainer);
            entityUI.transform.SetSiblingIndex(index);
            
            entityUI.EnableSegmentButton(false);
            
            UIDragReorderItem dragHandler = entityUI.GetComponent<UIDragReorderItem>();
            dragHandler.ClearAndAddDropHandler((dragItem, oldParent, newParent, oldIndex, newIndex) =>
            {
                if (oldParent.GetComponent<DropContainer>() == newParent.GetComponent<DropContainer>() &&
                    newParent.GetComponent<DropContainer>().containerType == DropContainer.ContainerType.Entities)
                {
                    OnEntityUIDropped?.Invoke(entity, oldIndex, newIndex);
                }
                else
                {
                    OnEntityUIDroppedToKeys?.Invoke(entity, newIndex);
                }
            });
            
            entityUI.SetSegmentTypeChangedCallback(null);
            ClearHighlightedVersion();
        }
    }
    
    /// <summary>
    /// Unity destroys the GameObject at the end of the frame, so comparing versionUI with the
    /// highlighted row right after Destroy still works.
    /// </summary>
    public void RemoveVersionUI(IVersionContext version)
    {
        if (_versionMap.TryGetValue(version, out var versionUI))
        {
            Destroy(versionUI.gameObject);
            _versionMap.Remove(version);

            bool wasLastVersion = _versionMap.Count == 0;
            bool wasHighlighted = _highlightedVersion == versionUI;

            if (wasHighlighted)
            {
                _highlightedVersion = null;
                SetCurrentVersionView(null);
                OnVersionUiDeselected?.Invoke();
            }

            // False is reported only when no version remains.
            if (wasLastVersion)
            {
                OnVersionsExist?.Invoke(false);
            }
        }
        else
        {
            Debug.LogWarning("Version not found in map!");
        }
    }
    
    public void UpdateVersionsUIOrder()
    {
        foreach (var kvp in _versionMap)
        {
            kvp.Value.UpdateOrder();
        }
    }
    
    /// <summary>
    /// Switches the highlight to the row of this version; an unknown version leaves the current
    /// highlight unchanged.
    /// </summary>
    public void HighlightVersion(IVersionContext version)
    {
        if (!_versionMap.TryGetValue(version, out var newHighlight))
        {
            return;
        }
        
        if (_highlightedVersion != null && _highlightedVersion != newHighlight)
        {
            _highlightedVersion.SetHighlight(false);
        }

        _highlightedVersion = newHighlight;
        _highlightedVersion.SetHighlight(true);
    }

    /// <summary>
    /// Unsubscribing the old view before subscribing the new one keeps HandleVersionViewChanged
    /// from being attached to several views or twice to the same one.
    /// </summary>
    private void SetCurrentVersionView(IVersionView view)
    {
        if (_currentVersionView != null)
        {
            _currentVersionView.OnEdited -= HandleVersionViewChanged;
        }

        _currentVersionView = view;

        if (_currentVersionView != null)
        {
            _currentVersionView.OnEdited += HandleVersionViewChanged;
        }
    }

    private void HandleVersionViewChanged()
    {
        OnVersionViewEdited?.Invoke();
        ClearHighlightedVersion();
    }

    /// <summary>
    /// Turns off the highlight on every version row, not only the stored one, and always reports a
    /// deselection, even if nothing was highlighted.
    /// </summary>
    public void ClearHighlightedVersion()
    {
        // Clear highlight from all versions
        foreach (var kvp in _versionMap)
        {
            kvp.Value.SetHighlight(false);
        }
        _highlightedVersion = null;
        OnVersionUiDeselected?.Invoke();
    }
    
    void HighlightOnly(EntityStringInfo target)
    {
        // if the same object is already highlighted, unhighlight it.
        if (_highlightedItem == target)
        {
            _highlightedItem.SetHighlight(false);
            _highlightedItem = null;
            return;
        }
        
        // Unhighlight all items.
        foreach (var item in _entityUIMap.Values)
        {
            item.SetHighlight(false);
        }

        // Highlight the new selected item.
        _highlightedItem = target;
        if (_highlightedItem != null)
        {
            _highlightedItem.SetHighlight(true);
            ScrollToItem(_highlightedItem);
        }
    }

    /// <summary>
    /// Scrolls only if the row sits inside a ScrollRect, using its viewport, or the ScrollRect's
    /// own RectTransform when no viewport is set, as the visible area.
    /// </summary>
    void ScrollToItem(EntityStringInfo target)
    {
        ScrollRect scrollRect = target.transform.GetComponentInParent<ScrollRect>();
        if (scrollRect != null)
        {
            RectTransform contentRect = scrollRect.content;
            RectTransform itemRect = target.GetComponent<RectTransform>();
            RectTransform viewportRect = scrollRect.viewport ?? scrollRect.GetComponent<RectTransform>();

            targetScroll.ScrollToMakeVisible(this,contentRect, itemRect, viewportRect, scrollRect);
        }
    }
    
    /// <summary>
    /// Routes the controller's selection to HighlightOnly; a context with no matching row only logs
    /// a warning.
    /// </summary>
    public void SubscribeToController(ClipController clipController)
    {
        clipController.OnEntityUISelected += (context) =>
        {
            (int, Type) key = (context.Table.Id, context.GetType());
            if (_entityUIMap.TryGetValue(key, out EntityStringInfo ui))
            {
                HighlightOnly(ui);
            }
            else
            {
                Debug.LogWarning($"UI element not found for context: {context}");
            }
        };
    }
    
    private void OnFlashlightToggleChanged(bool isOn)
    {
        flashlightIconImage.sprite = isOn ? flashlightOnIcon : flashlightOffIcon;
        OnFlashlightChanged?.Invoke(isOn);
    }
    
    /// <summary>
    /// Returns the row direction steps away among the container's EntityStringInfo children, in
    /// sibling order. With rows A, B, C: B and +1 gives C, A and -1 gives null. If current is not
    /// found its index is -1, so +1 returns the first row.
    /// </summary>
    public EntityStringInfo GetNeighborItem(EntityStringInfo current, Transform container, int direction)
    {
        List<EntityStringInfo> allItems = new List<EntityStringInfo>();
        foreach (Transform child in container)
        {
            EntityStringInfo tag = child.GetComponent<EntityStringInfo>();
            if (tag != null)
            {
                allItems.Add(tag);
            }
        }
        int currentIndex = allItems.IndexOf(current);
        int neighborIndex = currentIndex + direction;
        if (neighborIndex >= 0 && neighborIndex < allItems.Count)
        {
            return allItems[neighborIndex];
        }
        return null;
    }

    /// <summary>
    /// Reverse lookup from a row to its context, entities first then keys, reporting it as a
    /// selection; an unknown row reports nothing.
    /// </summary>
    public void InvokeSelectionCallback(EntityStringInfo ui)
    {
        foreach (var kvp in _entityMap)
        {
            if (kvp.Value == ui)
            {
                OnEntityUISelected?.Invoke(kvp.Key);
                return;
            }
        }

        foreach (var kvp in _keyMap)
        {
            if (kvp.Value == ui)
            {
                OnEntityUISelected?.Invoke(kvp.Key);
                return;
            }
        }
    }
    #endregion
}
