/*
 * Start builds the program's objects in dependency order. It sets the route service address, opens
 * the SQLite file in the persistent data folder, and shares one SqlContentService and one
 * ContextDataLoader among the event, workspace and clip controllers. Scene components are then
 * given those controllers before the current OS user's workspace is opened, so they are set up
 * before opening begins. Update ticks the clip controller each frame.
 */
using System;
using System.IO;
using ArcGIS.Samples.Storage;
using UnityEngine;

/// <summary>
/// The program's start: opens the database, creates the controllers, wires the scene and opens the local user's
/// workspace.
/// </summary>
public class EntryPoint : MonoBehaviour
{
    [SerializeField] private ClipView clipView;
    [SerializeField] private DataBridge dataBridge;
    [SerializeField] private SceneEntitiesController sceneEntitiesController;
    [SerializeField] private FocusCameraJumper focusCameraJumper;
    [SerializeField] private WorkspaceView workspaceView;
    [SerializeField] private PoitToPointProcessing poitToPointProcessing;
    [SerializeField] private TrackFollowingProcessing trackFollowingProcessing;
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private string routeServiceUrl = "http://127.0.0.1:5000";

    public WorkspaceController WorkspaceController { get; private set; }
    public EventController EventController { get; private set; }
    public ClipController ClipController { get; private set; }

    /// <summary>
    /// Update keeps running while this method waits on its awaits, so the controller properties
    /// stay null until they are assigned.
    /// </summary>
    private async void Start()
    {
        Provider.BaseAddress = routeServiceUrl;
        SqlContentService service = new SqlContentService(await Database.OpenAsync(Path.Combine(Application.persistentDataPath, "clips.db")));
        ContextDataLoader loader = new ContextDataLoader(service);
        EventController = new EventController(service, loader);
        WorkspaceController = new WorkspaceController(service, loader, EventController);
        ClipController = new ClipController(clipView, service, loader, EventController, new CirclingAroundController(clipView.CirclingAroundView),
            sceneEntitiesController, poitToPointProcessing, trackFollowingProcessing, videoPlayer);

        dataBridge.Init(EventController);
        sceneEntitiesController.Init(WorkspaceController, EventController, ClipController);
        focusCameraJumper.Init(EventController, ClipController);
        clipView.SubscribeToController(ClipController);
        workspaceView.Init(WorkspaceController, EventController, ClipController);
        await WorkspaceController.OpenWorkspace(Environment.UserName);
    }

    private void Update()
    {
        // ClipController is null until Start has got past the database open, hence the null check.
        ClipController?.Tick();
    }
}
