/*
 * Tests route search against a local RouteService started for each test; Provider.BaseAddress is
 * pointed at it, and it is disposed afterwards. The tests cover place lookup, a searched route
 * being saved, stored as a track and drawn again after a restart, and the profile buttons' mode
 * selection.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using RouteServiceStub;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class RouteTests : System.IDisposable
{
    private readonly RouteService _service = new();

    public RouteTests()
    {
        _service.Start();
        Provider.BaseAddress = _service.BaseAddress;
    }

    public void Dispose() => _service.Dispose();

    [Fact]
    public async Task PlaceResolvesAndUnknownThrows()
    {
        LatLng paris = await new Provider().SearchingCoordinatesByString("paris");
        // Coordinates are compared to six decimal places.
        Assert.Equal(48.8566, paris.Latitude, 6);
        Assert.Equal(2.3522, paris.Longitude, 6);
        await Assert.ThrowsAsync<System.ArgumentException>(() => new Provider().SearchingCoordinatesByString("Atlantis"));
    }

    [Fact]
    public void FoundRouteIsStoredAsATrackAndDrawnAndAnEmptyFieldStoresNothing()
    {
        string folder = TestProgram.NewFolder();
        // The program is given the local service's address as its route service.
        Actions actions = new(TestProgram.Start(folder, _service.BaseAddress));
        foreach (string line in new[] { "type Canvas/RouteSearch/From Berlin", "type Canvas/RouteSearch/To Potsdam",
                     "click Canvas/RouteSearch/Cycling", "click Canvas/RouteSearch/Search" })
            actions.Run(line);
        TestProgram.Until(() => Actions.Find("Map/Tracks").transform.childCount == 1);
        actions.Run("click Canvas/RouteSearch/Save");
        // Save keeps the route in RoutesInfo.FileData under the key 'From - To', here with 56
        // coordinates.
        Assert.Equal(56, RoutesInfo.FileData["Berlin - Potsdam"].RoutesData[0].Coordinates.Count);
        // Searching again with an empty To field must store nothing; this is checked after the
        // restart by there being a single track.
        actions.Run("type Canvas/RouteSearch/To \"\"");
        actions.Run("click Canvas/RouteSearch/Search");
        TestProgram.Frames(1);

        Scene scene = TestProgram.Start(folder, _service.BaseAddress);
        TrackContext track = scene.EntryPoint.EventController.GetCurrentEventContext.Entities.OfType<TrackContext>().Single();
        Assert.Equal("Berlin - Potsdam", track.Table.Name);
        Assert.Equal(56, track.Points.Count);
        Assert.Equal(52.52, track.Points.OrderBy(p => p.Order).First().Latitude, 6);
        TestProgram.Until(() => Actions.Find("Map/Tracks").transform.childCount == 1);
        Assert.Equal(56, Actions.Find("Map/Tracks/#0").GetComponent<LineRenderer>().positionCount);
    }

    [Fact]
    public void EachProfileButtonSendsItsMode()
    {
        EngineHost.Reset();
        GameObject root = new("Profiles");
        // The root stays inactive until the private buttons field is filled by reflection, so the
        // controller is first enabled with its buttons already in place.
        root.SetActive(false);
        ProfileButtonsController controller = root.AddComponent<ProfileButtonsController>();
        Button[] buttons = new Button[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject go = new("Button" + i);
            go.transform.SetParent(root.transform);
            go.AddComponent<Image>();
            buttons[i] = go.AddComponent<Button>();
        }
        typeof(ProfileButtonsController).GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, buttons);
        root.SetActive(true);
        EngineHost.Tick(0.02f);

        ModeType[] expected = { ModeType.Walking, ModeType.Cycling, ModeType.Driving };
        // Clicking out of index order shows that each click sets the static CurrentModeType for
        // that button and moves the yellow highlight, leaving the others white.
        foreach (int i in new[] { 2, 0, 1 })
        {
            buttons[i].onClick.Invoke();
            Assert.Equal(expected[i], ProfileButtonsController.CurrentModeType);
            for (int j = 0; j < 3; j++)
                Assert.Equal(i == j ? Color.yellow : Color.white, buttons[j].GetComponent<Image>().color);
        }
    }
}
