// The example host's scene: what the editor's scene and prefabs hold, built in code. Every first-commit component is
// placed with its serialized fields set; art is blank placeholders. No program logic lives here.
using System;
using System.Reflection;
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Samples.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Keeps the two objects the host needs after building: the EntryPoint, which the host polls until
/// it opens its event, and the map camera's HPTransform.
/// </summary>
public class Scene
{
    public EntryPoint EntryPoint;
    public HPTransform Camera;

    /// <summary>
    /// One 1x1 sprite is shared by every icon and sprite slot in the scene.
    /// </summary>
    private static readonly Sprite Blank = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));

    /// <summary>
    /// Builds the whole hierarchy under five roots, wires every serialized reference and passes the
    /// route service address to the EntryPoint.
    /// </summary>
    public static Scene Build(string routeServiceUrl)
    {
        var scene = new Scene();
        var prefabs = Node("Prefabs", null);
        var map = Node("Map", null);
        var program = Node("Program", null);
        var canvas = Node("Canvas", null);
        var eventSystem = Node("EventSystem", null);
        // All roots start inactive so every component is added and wired before any object is
        // enabled; Prefabs is never activated, so its templates stay dormant.
        foreach (var root in new[] { prefabs, map, program, canvas, eventSystem }) root.SetActive(false);
        eventSystem.AddComponent<EventSystem>();

        // Map and camera.
        var mapComponent = map.AddComponent<ArcGISMapComponent>();
        var cameraObject = Node("MapCamera", map);
        // Tagged as the main camera; it also supplies the UI camera for the placemark builder.
        cameraObject.tag = "MainCamera";
        cameraObject.AddComponent<Camera>();
        // The camera HPTransform is stored on the scene and handed to the focus jumper, map mover,
        // track following processing and video player.
        var cameraHp = scene.Camera = cameraObject.AddComponent<HPTransform>();
        var cameraLocation = cameraObject.AddComponent<ArcGISLocationComponent>();
        var cameraComponent = cameraObject.AddComponent<ArcGISCameraComponent>();
        var cameraController = cameraObject.AddComponent<ArcGISCameraControllerComponent>();
        // Two named line renderers on the map, given to the map layer switcher.
        var northTop = Node("NorthTop", map).AddComponent<LineRenderer>();
        var southTop = Node("SouthTop", map).AddComponent<LineRenderer>();
        var markersParent = Node("Markers", map);
        var tracksParent = Node("Tracks", map);
        var routesParent = Node("Routes", map);

        // Prefabs.
        var material = new Material((Shader)null);
        // One line template is shared by both line creators, for tracks and for routes.
        var linePrefab = Node("Line", prefabs).AddComponent<LineRenderer>();
        linePrefab.material = material;
        linePrefab.gameObject.AddComponent<TrackInfo>();
        linePrefab.gameObject.AddComponent<SceneTrack>();
        // A track's location component stays at its default place, (0, 0, 0) on the ground.
        linePrefab.gameObject.AddComponent<HPTransform>().UniversePosition = mapComponent.View.GeographicToWorld(new ArcGISPoint(0, 0, 0));
        linePrefab.gameObject.AddComponent<ArcGISLocationComponent>();
        var markerPrefab = MarkerPrefab(prefabs);
        var entityRow = EntityRow(prefabs);
        var versionRow = VersionRow(prefabs);
        // Context menu item template; its label and button are private fields filled by
        // reflection.
        var menuItem = Node("MenuItem", prefabs, typeof(RectTransform)).AddComponent<ContextMenuItem>();
        Set(menuItem, "label", Text("Label", menuItem.gameObject, ""));
        Set(menuItem, "button", menuItem.gameObject.AddComponent<Button>());

        // The program's components, one object each.
        T Part<T>(GameObject parent = null) where T : Component => Node(typeof(T).Name, parent ?? program).AddComponent<T>();
        var entryPoint = scene.EntryPoint = Part<EntryPoint>();
        var sceneEntities = Part<SceneEntitiesController>();
        // The placemark and track builders sit on the Markers and Tracks objects rather than under
        // Program.
        var markersBuilder = markersParent.AddComponent<PlacemarkObjectBuilder>();
        var trackBuilder = tracksParent.AddComponent<TrackObjectBuilder>();
        var dataBridge = Part<DataBridge>();
        var fileManager = Part<FileManager>();
        var focusJumper = Part<FocusCameraJumper>();
        var mapMover = Part<MapMover>();
        var zoomController = Part<MapZoomController>();
        var monitor = Part<MonitorState>();
        var timeline = Part<TimelineDataFiller>();
        var ptpBuilder = Part<PointToPointBuilder>();
        var ptpProcessing = Part<PoitToPointProcessing>();
        var tfProcessing = Part<TrackFollowingProcessing>();
        var videoPlayer = Part<VideoPlayer>();
        var recorder = Part<RecorderController>();
        var videoRecorder = Part<VideoRecorder>();
        var markersVisual = Part<PlaceMarkersVisualController>();
        var mapUpdater = Part<MapUpdater>();
        var breadcrumbs = Part<BreadcrumbCreator>();
        // Two separate LineCreators: the one on Tracks goes to the track builder, the one on
        // Routes to the point-to-point builder.
        var trackLines = tracksParent.AddComponent<LineCreator>();
        var routeLines = routesParent.AddComponent<LineCreator>();
        var pointMover = Part<PointMover>();
        var cameraMover = Part<CameraMover>();
        var trackBuilderPart = Part<TrackBuilder>();
        var elevation = Part<ElevationHelper>();
        var mapLayerSwitcher = Part<MapLayerSwitcher>();
        var routeSearch = Part<RouteSearchEngine>();
        var profiles = Part<ProfileButtonsController>();
        var notifications = Part<NotificationController>();
        var blocker = Part<UIBlocker>();
        var recording = Part<RecordingGeneration>();
        var menuInput = Part<ContextMenuInput>();
        // One settings container is shared by both processing components and the clip view.
        var settings = new ProcessingSettingsContainer
        {
            CirclingSettings = ScriptableObject.CreateInstance<CirclingAroundSettings>(),
            TrackSettings = ScriptableObject.CreateInstance<TrackFollowingSettings>(),
            PointToPointSettings = ScriptableObject.CreateInstance<PointToPointSettings>()
        };

        // The main canvas and its panels.
        canvas.AddComponent<Canvas>();
        var workspaceView = canvas.AddComponent<WorkspaceView>();
        var import = ButtonNode("Import", canvas);
        var switchMap = ButtonNode("SwitchMap", canvas);
        var record = ButtonNode("Record", canvas);
        var search = Node("RouteSearch", canvas);
        var from = InputNode("From", search);
        var to = InputNode("To", search);
        var walking = ButtonNode("Walking", search);
        var cycling = ButtonNode("Cycling", search);
        var driving = ButtonNode("Driving", search);
        var searchButton = ButtonNode("Search", search);
        var saveButton = ButtonNode("Save", search);
        var monitorPanel = Node("Monitor", canvas);
        var abort = ButtonNode("Abort", monitorPanel);
        var notification = Node("Notification", canvas);
        var notificationText = Text("Text", notification, "");
        var blockerPanel = Node("Blocker", canvas);
        var recordingPanel = Node("RecordingPanel", canvas);
        // UI nodes ask for a RectTransform when the object is created.
        var menu = Node("ContextMenu", canvas, typeof(RectTransform)).AddComponent<ContextMenuController>();
        menu.Container = Node("Items", menu.gameObject, typeof(RectTransform)).GetComponent<RectTransform>();
        menu.SubMenuContainer = Node("SubItems", menu.gameObject, typeof(RectTransform)).GetComponent<RectTransform>();
        menu.ItemPrefab = menuItem;
        // The menu stays hidden until something opens it.
        menu.gameObject.SetActive(false);
        var clipView = ClipPanel(canvas, entityRow, versionRow, settings, videoPlayer);
        // The clip panel starts hidden.
        clipView.gameObject.SetActive(false);

        // Serialized references, as the editor's scene holds them.
        Set(entryPoint, "clipView", clipView);
        Set(entryPoint, "dataBridge", dataBridge);
        Set(entryPoint, "sceneEntitiesController", sceneEntities);
        Set(entryPoint, "focusCameraJumper", focusJumper);
        Set(entryPoint, "workspaceView", workspaceView);
        Set(entryPoint, "poitToPointProcessing", ptpProcessing);
        Set(entryPoint, "trackFollowingProcessing", tfProcessing);
        Set(entryPoint, "videoPlayer", videoPlayer);
        // The address the host's route service listens on.
        Set(entryPoint, "routeServiceUrl", routeServiceUrl);
        Set(sceneEntities, "videoPlayer", videoPlayer);
        Set(sceneEntities, "_recorderController", recorder);
        Set(sceneEntities, "_markersBuilder", markersBuilder);
        Set(sceneEntities, "_trackBuilder", trackBuilder);
        Set(markersBuilder, "_markerPrefab", markerPrefab);
        Set(markersBuilder, "arcGISMapComponent", mapComponent);
        Set(markersBuilder, "_uiCamera", cameraObject.GetComponent<Camera>());
        Set(trackBuilder, "_mapUpdater", mapUpdater);
        Set(trackBuilder, "_breadcrumbsCreator", breadcrumbs);
        Set(trackBuilder, "_lineCreator", trackLines);
        Set(trackLines, "_linePrefab", linePrefab);
        Set(routeLines, "_linePrefab", linePrefab);
        Set(dataBridge, "_routeSearchEngine", routeSearch);
        Set(fileManager, "importButton", import);
        Set(focusJumper, "mapMover", mapMover);
        Set(focusJumper, "mapCameraHpTransform", cameraHp);
        Set(focusJumper, "mapLocation", cameraLocation);
        Set(focusJumper, "sceneEntitiesController", sceneEntities);
        Set(mapMover, "_mapComponent", mapComponent);
        Set(mapMover, "_mapCameraHpTransform", cameraHp);
        Set(mapMover, "_mapUpdater", mapUpdater);
        Set(mapMover, "_monitorState", monitor);
        Set(mapMover, "_pointMover", pointMover);
        Set(mapMover, "_videoRecorder", videoRecorder);
        Set(zoomController, "controllerComponent", cameraController);
        Set(zoomController, "sceneEntitiesController", sceneEntities);
        Set(monitor, "_mapComponent", mapComponent);
        // Six text labels are created under Monitor, each named for the value it shows, as in
        // "Speed" for _speed.
        foreach (var (field, name) in new[] { ("_speed", "Speed"), ("_mapHeight", "Height"), ("_mapAltitude", "Altitude"),
                     ("_scaleFactor", "ScaleFactor"), ("_lod", "LOD"), ("_loadingState", "Loading") })
            Set(monitor, field, Text(name, monitorPanel, ""));
        Set(monitor, "_cameraMover", cameraMover);
        Set(monitor, "_mapUpdater", mapUpdater);
        Set(monitor, "_cameraComponent", cameraComponent);
        // The Abort button on the Monitor panel.
        Set(monitor, "_abordLoadingButton", abort);
        Set(timeline, "_breadcrumbCreator", breadcrumbs);
        Set(timeline, "_mapComponent", mapComponent);
        Set(timeline, "_mapMover", mapMover);
        Set(ptpBuilder, "_poitToPointProcessing", ptpProcessing);
        Set(ptpBuilder, "_dataBridge", dataBridge);
        Set(ptpBuilder, "_mapUpdater", mapUpdater);
        Set(ptpBuilder, "_pointMover", pointMover);
        Set(ptpBuilder, "_lineCreator", routeLines);
        Set(ptpBuilder, "_breadcrumbCreator", breadcrumbs);
        Set(ptpProcessing, "_settings", settings);
        Set(ptpProcessing, "_pointToPointBuilder", ptpBuilder);
        Set(ptpProcessing, "_timelineDataFiller", timeline);
        Set(tfProcessing, "_settings", settings);
        Set(tfProcessing, "_breadcrumbCreator", breadcrumbs);
        Set(tfProcessing, "_timelineDataFiller", timeline);
        Set(tfProcessing, "_mapCameraHpTransform", cameraHp);
        Set(videoPlayer, "_mapCameraHpTransform", cameraHp);
        Set(videoPlayer, "_pointMover", pointMover);
        Set(videoPlayer, "_placeMarkersVisualController", markersVisual);
        Set(videoPlayer, "_pointToPointBuilder", ptpBuilder);
        Set(recorder, "_recordButton", record);
        Set(recorder, "_videoPlayer", videoPlayer);
        Set(recorder, "_videoRecorder", videoRecorder);
        Set(recorder, "_recordingGeneration", recording);
        Set(markersVisual, "_pointMover", pointMover);
        Set(markersVisual, "_trackFollowingProcessing", tfProcessing);
        Set(markersVisual, "_trackBuilder", trackBuilderPart);
        // A public field, assigned directly.
        mapUpdater.mapLocationComponent = cameraLocation;
        Set(elevation, "_map", mapComponent);
        Set(mapLayerSwitcher, "_switchButton", switchMap);
        Set(mapLayerSwitcher, "_mapComponent", mapComponent);
        // Each of the four material slots gets its own copy of the base material.
        foreach (var field in new[] { "_chromakeyNorthMaterial", "_chromakeySouthMaterial", "_northTopMaterial", "_southTopMaterial" })
            Set(mapLayerSwitcher, field, new Material(material));
        Set(mapLayerSwitcher, "_northTopRenderer", northTop);
        Set(mapLayerSwitcher, "_southTopRenderer", southTop);
        Set(routeSearch, "_routeBuilder", dataBridge);
        Set(routeSearch, "_profileButtonsController", profiles);
        Set(routeSearch, "_firstField", from);
        Set(routeSearch, "_secondField", to);
        Set(routeSearch, "_searchButton", searchButton);
        Set(routeSearch, "_saveDataButton", saveButton);
        // Each profile button gets an Image next to its Button before the array is handed over.
        foreach (var b in new[] { walking, cycling, driving }) b.gameObject.AddComponent<Image>();
        Set(profiles, "buttons", new[] { walking, cycling, driving });
        Set(notifications, "_messagePanel", notification);
        Set(notifications, "_messageTextMeshPro", notificationText);
        Set(blocker, "_blockerPanel", blockerPanel);
        Set(recording, "_viewLoadingPanel", recordingPanel);
        Set(menuInput, "contextMenu", menu);
        // Both panels are hidden while the canvas is still inactive, so they start off.
        notification.SetActive(false);
        recordingPanel.SetActive(false);

        // The camera starts high above Europe, looking down.
        var start = mapComponent.View.GeographicToWorld(new ArcGISPoint(10, 50, 3000000, ArcGISSpatialReference.WGS84()));
        // ArcGISPoint(10, 50, 3000000) in WGS84 is longitude 10, latitude 50, 3,000 km up.
        cameraHp.UniversePosition = start;
        // The local east-north-up rotation at the start point is turned 90 degrees about its X
        // axis.
        cameraHp.UniverseRotation = math.mul(mapComponent.View.GetENUReference(start).GetRotation(), quaternion.Euler(math.radians(90), 0, 0));

        // The program root is enabled last, after the event system, the map and the UI it refers
        // to.
        foreach (var root in new[] { eventSystem, map, canvas, program }) root.SetActive(true);
        return scene;
    }

    /// <summary>
    /// Marker template: a canvas with a collider, location and info components, a Visual child
    /// holding the layout, and a separate hotspot collider.
    /// </summary>
    private static GameObject MarkerPrefab(GameObject prefabs)
    {
        var marker = Node("Marker", prefabs, typeof(RectTransform));
        marker.AddComponent<Canvas>();
        marker.AddComponent<BoxCollider>();
        marker.AddComponent<HPTransform>();
        marker.AddComponent<ArcGISLocationComponent>();
        var info = marker.AddComponent<PlaceMarkerInfo>();
        var visibility = marker.AddComponent<PlaceMarkersVisibility>();
        marker.AddComponent<ScenePlacemarker>();
        var visual = Node("Visual", marker, typeof(RectTransform));
        // The Visual child is handed to the visibility component.
        Set(visibility, "visual", visual);
        info.VerticalGroup = Node("Group", visual, typeof(RectTransform)).AddComponent<VerticalLayoutGroup>();
        var group = info.VerticalGroup.gameObject;
        info.MaskWrapper = Node("IconFrame", group, typeof(RectTransform)).GetComponent<RectTransform>();
        info.Icon = Node("Icon", info.MaskWrapper.gameObject, typeof(RectTransform)).AddComponent<Image>();
        // The icon is 100 by 100 units; the label below is 187.5 by 50.
        info.Icon.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
        info.Lable = Text("Label", group, "");
        info.LableTransform = info.Lable.GetComponent<RectTransform>();
        info.LableTransform.sizeDelta = new Vector2(187.5f, 50);
        info.LableBackground = Node("LabelBackground", info.Lable.gameObject, typeof(RectTransform)).AddComponent<Image>();
        // A second BoxCollider on a Hotspot child, kept in ColliderHelper apart from the marker's
        // own collider.
        info.ColliderHelper = Node("Hotspot", marker).AddComponent<BoxCollider>();
        var mark = Node("SelectionMark", visual);
        // The selection mark starts inactive.
        mark.SetActive(false);
        Set(info, "selectionMark", mark);
        return marker;
    }

    /// <summary>
    /// Entity row template: name text, a visibility button with its icon, a segment button and a
    /// highlight.
    /// </summary>
    private static GameObject EntityRow(GameObject prefabs)
    {
        var row = Node("EntityRow", prefabs, typeof(RectTransform));
        var info = row.AddComponent<EntityStringInfo>();
        row.AddComponent<UIDragReorderItem>();
        Set(info, "nameText", Text("Name", row, ""));
        var visibility = ButtonNode("Visibility", row);
        Set(info, "visibilityButton", visibility);
        Set(info, "visibilityIcon", visibility.gameObject.AddComponent<Image>());
        // Both sprites are the blank one, so visible and hidden look the same in this scene.
        Set(info, "visibleSprite", Blank);
        Set(info, "hiddenSprite", Blank);
        var segment = ButtonNode("Segment", row);
        Set(info, "segmentButton", segment);
        // The segment label is the "Text" child that ButtonNode adds; inactive children are
        // searched too.
        Set(info, "segmentText", segment.GetComponentInChildren<TextMeshProUGUI>(true));
        var highlight = Node("Highlight", row);
        // The highlight starts off.
        highlight.SetActive(false);
        Set(info, "highlight", highlight);
        return row;
    }

    /// <summary>
    /// Version row template: name, parameters text, a delete button and a highlight that starts
    /// off.
    /// </summary>
    private static GameObject VersionRow(GameObject prefabs)
    {
        var row = Node("VersionRow", prefabs, typeof(RectTransform));
        var info = row.AddComponent<VersionStringInfo>();
        Set(info, "nameText", Text("Name", row, ""));
        Set(info, "paramsText", Text("Params", row, ""));
        Set(info, "deleteButton", ButtonNode("Delete", row));
        var highlight = Node("Highlight", row);
        highlight.SetActive(false);
        Set(info, "highlight", highlight);
        return row;
    }

    /// <summary>
    /// Builds the clip panel with its texts, icons, three scroll lists, buttons, flashlight toggle
    /// and the three mode views, all wired by field name.
    /// </summary>
    private static ClipView ClipPanel(GameObject canvas, GameObject entityRow, GameObject versionRow,
        ProcessingSettingsContainer settings, VideoPlayer videoPlayer)
    {
        var panel = Node("ClipPanel", canvas, typeof(RectTransform));
        var view = panel.AddComponent<ClipView>();
        Set(view, "clipTypeTxt", Text("ClipType", panel, ""));
        Set(view, "eventNameTxt", Text("EventName", panel, ""));
        var name = Node("ClipName", panel, typeof(RectTransform));
        var editable = name.AddComponent<EditableText>();
        Set(editable, "label", Text("Label", name, ""));
        var input = InputNode("Input", name);
        // The input starts inactive under the clip name, with the label next to it.
        input.gameObject.SetActive(false);
        Set(editable, "inputField", input);
        Set(view, "clipNameEditable", editable);
        Set(view, "clipTypeIcon", Node("TypeIcon", panel, typeof(RectTransform)).AddComponent<Image>());
        // All five icon sprites are the blank one.
        foreach (var field in new[] { "CirclingAroundIcon", "PointToPointIcon", "TrackFollowingIcon", "flashlightOnIcon", "flashlightOffIcon" })
            Set(view, field, Blank);
        Set(view, "flashlightIconImage", Node("FlashlightIcon", panel, typeof(RectTransform)).AddComponent<Image>());
        // Each container is the content of its own scroll view, named after the list.
        Set(view, "entitiesContainer", ListNode("Entities", panel));
        Set(view, "keysContainer", ListNode("Keys", panel));
        Set(view, "versionsContainer", ListNode("Versions", panel));
        Set(view, "entityPrefab", entityRow);
        Set(view, "versionPrefab", versionRow);
        Set(view, "computeButton", ButtonNode("Compute", panel));
        Set(view, "computeAndPlayButton", ButtonNode("ComputeAndPlay", panel));
        Set(view, "quitButton", ButtonNode("Quit", panel));
        Set(view, "flashlightToggle", Node("Flashlight", panel, typeof(RectTransform)).AddComponent<Toggle>());
        var circling = Node("CirclingView", panel, typeof(RectTransform)).AddComponent<CirclingAroundView>();
        foreach (var field in new[] { "altitude", "clipTime", "flightAngle", "radius", "sideTilt" })
            Set(circling, field + "Input", InputNode(char.ToUpper(field[0]) + field.Substring(1), circling.gameObject));
        Set(circling, "reverseToggle", Node("Reverse", circling.gameObject, typeof(RectTransform)).AddComponent<Toggle>());
        Set(circling, "smoothEaseToggle", Node("SmoothEase", circling.gameObject, typeof(RectTransform)).AddComponent<Toggle>());
        Set(view, "CirclingAroundView", circling);
        Set(view, "PointToPointView", Node("PointToPointView", panel, typeof(RectTransform)).AddComponent<PointToPointView>());
        Set(view, "TrackFollowingView", Node("TrackFollowingView", panel, typeof(RectTransform)).AddComponent<TrackFollowingView>());
        Set(view, "settingsContainer", settings);
        Set(view, "videoPlayer", videoPlayer);
        return view;
    }

    /// <summary>A list in a scroll view; the list itself is returned.</summary>
    private static Transform ListNode(string name, GameObject parent)
    {
        var scroll = Node(name + "Scroll", parent, typeof(RectTransform)).AddComponent<ScrollRect>();
        var list = Node(name, scroll.gameObject, typeof(RectTransform)).GetComponent<RectTransform>();
        scroll.content = list;
        // The viewport is the scroll object's own RectTransform.
        scroll.viewport = scroll.GetComponent<RectTransform>();
        return list;
    }

    private static GameObject Node(string name, GameObject parent, params Type[] components)
    {
        // Listed components are added at creation, so a UI node has a RectTransform in place of a
        // plain Transform from the start.
        var go = new GameObject(name, components);
        // With worldPositionStays false the child keeps its local values; a null parent leaves the
        // object as a root.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    private static TextMeshProUGUI Text(string name, GameObject parent, string text)
    {
        var t = Node(name, parent, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    private static Button ButtonNode(string name, GameObject parent)
    {
        var button = Node(name, parent, typeof(RectTransform)).AddComponent<Button>();
        // Each button has a "Text" child showing its own name, which Tree prints as its label.
        Text("Text", button.gameObject, name);
        return button;
    }

    private static TMP_InputField InputNode(string name, GameObject parent) =>
        Node(name, parent, typeof(RectTransform)).AddComponent<TMP_InputField>();

    /// <summary>Sets a serialized field, as the engine does when it loads the scene.</summary>
    private static void Set(object target, string field, object value)
    {
        // Walks up the base types because GetField does not return private fields declared in a
        // base class; the most derived match wins.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var f = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null)
            {
                f.SetValue(target, value);
                return;
            }
        }
        // Reached when no type in the chain declares the field.
        throw new ArgumentException($"{target.GetType().Name} has no field {field}");
    }
}
