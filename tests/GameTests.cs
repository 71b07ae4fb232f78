// One test a job, through the player's own scenes and commands, then the rules the jobs rest on.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    readonly StringWriter output = new StringWriter();
    /// <summary>
    /// The private currentSpeed field of CarController is reached by reflection so that tests can
    /// both read it through Speed and overwrite it to set up a case.
    /// </summary>
    static readonly FieldInfo speed = typeof(CarController).GetField("currentSpeed", BindingFlags.NonPublic | BindingFlags.Instance);

    // A new player: nothing saved, the session's counters at zero, the menu run for a frame, seed 1.
    public GameTests()
    {
        PlayerPrefs.DeleteAll();
        // Static fields keep their values across test instances in one process, so both counters
        // are put back to 0 here; otherwise a test's printed counts would depend on which tests
        // ran before it.
        typeof(MainMenu).GetField("openTotals", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        typeof(GameManager).GetField("adsTotal", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        Application.quitRequested = Input.mouseHeld = false;
        // Console output goes into `output` from here on, before the menu starts, so Printed also
        // counts lines written by the first menu frame.
        Console.SetOut(output);
        Program.Start();
        // Seed 1 fixes the track layout that the row directions and camera angles below depend on.
        Run("seed 1; wait 0.02");
    }

    /// <summary>
    /// Commands are split on "; " exactly, so a separator without the space would leave two
    /// commands joined as one.
    /// </summary>
    static void Run(string commands) => Array.ForEach(commands.Split("; "), Program.Command);
    static GameObject Find(string name) => Engine.objects.First(g => g.name == name);
    static string Text(string name) => Find(name).GetComponent<Text>().text;
    static TrackGenerator Track => Find("Track").GetComponent<TrackGenerator>();
    static Transform Car => Find("Car").transform;
    static float Speed => (float)speed.GetValue(Car.GetComponent<CarController>());
    /// <summary>
    /// Splitting on the text gives one piece more than it has occurrences, e.g. "a x b x" split on
    /// "x" gives three pieces, so two; the count covers everything printed since the constructor.
    /// </summary>
    int Printed(string text) => output.ToString().Split(text).Length - 1;

    static void Until(Func<bool> done)
    {
        // The 1200-frame cap ends the loop when the condition is never met, so the following
        // assertions fail instead of the test hanging.
        for (int frame = 0; frame < 1200 && !done(); frame++)
            Engine.Frame();
    }

    /// <summary>
    /// The run counts as crashed once no object named Car remains.
    /// </summary>
    static void UntilCrash() => Until(() => !Engine.objects.Any(g => g.name == "Car"));

    // Runs until the car is `ahead` units short of the centre of its row's corner square.
    static void DriveTo(float ahead)
    {
        Transform car = Car;
        Vector3 along = Track.GetDirections(0);
        // Before any corner is counted this targets row 1's start, and afterwards row 2's, moved
        // back half a road width along the next row's direction.
        Vector3 centre = Track.GetRowStartPosition(Text("CornersText") == "0" ? 1 : 2) - Track.GetDirections(1) * Track.roadWidth / 2;
        // This is the remaining distance along the current row, measured on x and z only: with
        // along (0,0,1), centre.z 50 and car.z 36 it gives 14, which stops a DriveTo(15).
        Until(() => (centre.x - car.position.x) * along.x + (centre.z - car.position.z) * along.z <= ahead);
    }

    static void TakeCorner(float releaseAt = 0)
    {
        // The button is held from 15 units before the corner square's centre and released
        // `releaseAt` units before it, at the centre itself by default.
        DriveTo(15);
        Run("hold");
        DriveTo(releaseAt);
        Run("release; wait 0.5");
    }

    [Fact]
    public void MenuListsTheCarsAndPlaysTheChosenOne()
    {
        Assert.Equal("0", Text("HighscoreText"));
        Assert.Equal(new[] { true, false, false }, Engine.objects.Where(g => g.name == "Body(Clone)").Select(g => g.activeSelf));
        Slider topSpeed = Find("TopSpeedSlider").GetComponent<Slider>();
        // The first car starts selected: top speed 100 on a slider running from 72 to 110.
        Assert.Equal((100, 72, 110), (topSpeed.value, topSpeed.minValue, topSpeed.maxValue));
        // Scrolling back from the first car wraps to the last, which shows both drive icons and
        // 110; two steps forward then pass the first car and reach the second, front-driven with
        // 90.
        Run("click ScrollCar -1");
        Assert.Equal((true, true, 110f), (Find("FwdIcon").activeSelf, Find("RwdIcon").activeSelf, topSpeed.value));
        Run("click ScrollCar 1; click ScrollCar 1");
        Assert.Equal((true, false, 90f), (Find("FwdIcon").activeSelf, Find("RwdIcon").activeSelf, topSpeed.value));
        Run("click Play; wait 0.02");
        Assert.Equal(("CarsData/Hatch", "DriftStage"), (PlayerPrefs.GetString("SelectedCar"), SceneManager.GetActiveScene().name));
    }

    [Fact]
    public void MenuOpensCallTheSdkAndEscapeExits()
    {
        Run("click Play; wait 0.05; click ExitToMainMenu; wait 0.05");
        // Over the opening menu and two returns to it, the pop window prints once in total, and
        // the interstitial appears only on the second return.
        Assert.Equal((1, 0), (Printed("pop window"), Printed("interstitial")));
        Run("click Play; wait 0.05; click ExitToMainMenu; wait 0.05");
        Assert.Equal((1, 1), (Printed("pop window"), Printed("interstitial")));
        Run("key Escape; wait 1");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void DragOrbitsTheMenuCameraAndTheDecorationFloats()
    {
        Transform cam = Find("MainCamera").transform;
        Vector3 start = cam.position;
        Run("hold; drag 10; wait 0.02");
        Assert.NotEqual(start.x, cam.position.x);
        // Dragging moves the camera sideways while its distance from the world origin stays the
        // same to three decimals, so it orbits the origin.
        Assert.Equal(start.magnitude, cam.position.magnitude, 3);
        start = cam.position;
        // Neither a drag over UI nor a drag with freeze set may move the camera; both are checked
        // by the single equality below.
        Run("pointer ui; drag 10; wait 0.02; pointer scene");
        cam.GetComponent<RotateCamera>().freeze = true;
        Run("drag 10; wait 0.02");
        Assert.Equal(start, cam.position);
        Run("wait 5");
        // After 5 s the decoration is within 0.2 of (0, 4, 4) but more than 1e-4 away from it, so
        // it moves near that point rather than resting on it.
        Assert.InRange((Find("Decoration").transform.position - new Vector3(0, 4, 4)).magnitude, 1e-4f, 0.2f);
    }

    [Fact]
    public void TrackAdvancesAndCountsEachCorner()
    {
        Run("click Play; wait 0.02");
        // The stage starts with three corners and fourteen walls.
        Assert.Equal((3, 4 * 2 + 3 * 2), (Engine.objects.Count(g => g.CompareTag("Corner")), Engine.objects.Count(g => g.CompareTag("Wall"))));
        Vector3 secondRow = Track.GetDirections(1);
        TakeCorner();
        // Once a corner is passed, the row that was next becomes row 0 and the counter shows 1.
        Assert.Equal(("1", secondRow), (Text("CornersText"), Track.GetDirections(0)));
        TakeCorner();
        // Corners are added ahead as they are passed: three at the start and four after two have
        // been passed.
        Assert.Equal(("2", 4), (Text("CornersText"), Engine.objects.Count(g => g.CompareTag("Corner"))));
    }

    [Fact]
    public void SelectedCarIsBuiltAndDrivesDownTheRow()
    {
        Run("click Play; wait 1");
        // Each of the four wheels sits three levels below the car's transform.
        Assert.Equal(4, Engine.objects.Count(g => g.name == "Wheel(Clone)" && g.transform.parent.parent.parent == Car));
        Assert.NotEqual(Quaternion.identity, Find("Wheel(Clone)").transform.localRotation);
        // Speed rises by 22 per second, so one second from rest gives about 22 and about 22 × 1 /
        // 2 = 11 units of travel.
        Assert.Equal(22, Speed, 0);
        Assert.InRange(Car.position.z, 10.5f, 11.5f);
        speed.SetValue(Car.GetComponent<CarController>(), 99.9f);
        Car.position = new Vector3(3, 0, Car.position.z);
        Run("wait 0.5");
        // 99.9 plus half a second of acceleration stops at 100, the first car's top speed.
        Assert.Equal(100, Speed);
        Assert.InRange(Car.position.x, 0.5f, 1.5f);   // eased towards the centre line
    }

    [Fact]
    public void DriftScoresAndReleaseTurnsIntoTheNextRow()
    {
        Run("click Play; wait 0.02");
        TakeCorner();   // with seed 1 the rows run +z, +x, +z, -x: the second corner turns the camera
        DriveTo(15);
        Run("hold; wait 0.02");
        // `step` is the change in speed over one frame at 22 per second.
        float before = Speed, score = GameManager.instance.DriftScore, step = 22 * Time.deltaTime;
        Run("wait 0.1");
        // The formulas count six frames, with speed falling by one step in each; every frame
        // scores its new speed × step / 10, and the six speeds from before − step down to before −
        // 6·step add up to 6·before − 21·step.
        Assert.Equal(before - 6 * step, Speed, 2);
        Assert.Equal((6 * before - 21 * step) / 10 * step, GameManager.instance.DriftScore - score, 2);
        Assert.NotEqual(Track.GetDirections(0), Car.forward);
        Assert.True(Car.GetComponentsInChildren<Skidmark>().All(s => s.emit) && Car.GetComponentsInChildren<ParticleSystem>().All(p => p.emission.enabled));
        Transform cam = Find("MainCamera").transform;
        float yaw = cam.rotation.eulerAngles.y;
        DriveTo(0);
        before = Speed;
        Run("release; wait 0.02");
        // The expected value cuts speed by 10% and then takes one step off; the opposite order
        // would come out 0.1·step higher, which this precision can tell apart.
        Assert.Equal(before * 0.9f - step, Speed, 2);
        Assert.False(Car.GetComponentsInChildren<Skidmark>().Any(s => s.emit) || Car.GetComponentsInChildren<ParticleSystem>().Any(p => p.emission.enabled));
        Run("wait 0.5");
        // The camera yaw follows the bisector of the current and next rows: +x then +z gives 45°,
        // and after the turn +z then −x gives −45°, or 315.
        Assert.Equal((45, 315), (Math.Round(yaw), Math.Round(cam.rotation.eulerAngles.y)));
        Assert.Equal(0, (Car.forward - Track.GetDirections(0)).magnitude, 3);
        // A speed of 0.1 is set during a drift so that the next frame's drop would take it below
        // zero.
        Run("hold; wait 0.02");
        speed.SetValue(Car.GetComponent<CarController>(), 0.1f);
        score = GameManager.instance.DriftScore;
        Run("wait 0.02");
        Assert.Equal((0, score), (Speed, GameManager.instance.DriftScore));   // a drift stops at 0
    }

    [Fact]
    public void WallEndsTheRunThenRestartAndExitToTheMenu()
    {
        Run("click Play; wait 0.02");
        TakeCorner();
        UntilCrash();   // no drift: into the far wall of the next corner
        Transform cam = Find("MainCamera").transform;
        Vector3 shaken = cam.position;
        Run("wait 0.3");
        Vector3 toCrash = Find("Crash(Clone)").transform.position - cam.position;
        // 0.3 s after the crash the camera has moved from where it stood, and it faces the crash
        // object to one decimal.
        Assert.NotEqual(shaken, cam.position);
        Assert.Equal(0, (toCrash / toCrash.magnitude - cam.forward).magnitude, 1);
        Assert.Equal((false, true, true), (Find("GameWindow").activeSelf, Find("GameOverWindow").activeSelf, Find("NewBestText").activeSelf));
        string best = Text("HighscoreText");
        // After this first game over, the shown score, the highscore and the saved score match
        // when rounded to whole numbers, one corner is saved, and the interstitial has printed
        // once.
        Assert.Equal((best, best, 1, 1), (Text("DriftScoreText"), PlayerPrefs.GetFloat("DriftScore").ToString("F0"), PlayerPrefs.GetInt("CornersPassed"), Printed("interstitial")));
        Run("click Restart; wait 0.02");
        Assert.Equal(("0", "0", false), (Text("DriftScoreText"), Text("CornersText"), Find("GameOverWindow").activeSelf));
        // Restart puts the car back at the start of the first row.
        Assert.InRange(Car.position.z, 0, 0.1f);
        Run("click ExitToMainMenu; wait 0.02");
        Assert.Equal(("MainMenu", best), (SceneManager.GetActiveScene().name, Text("HighscoreText")));
    }

    [Fact]
    public void SkidmarkFollowsTheEmitterFadesAndExpires()
    {
        Run("click Play; wait 0.5");
        Skidmark skid = Car.GetComponentsInChildren<Skidmark>()[0];
        // Shortening the duration to 1 lets the fade finish inside the 1.1 s wait below.
        skid.duration = 1;
        skid.emit = true;
        Run("wait 0.5");
        Mesh mesh = skid.GetComponent<MeshFilter>().mesh;
        Vector3[] v = mesh.vertices;
        Assert.InRange(v.Length, 8, 1000);
        // The strip begins within minDist of the local origin, and its vertices come in pairs,
        // each pair more than minDist from the one before.
        Assert.InRange(v[0].magnitude, 0, skid.minDist);
        for (int i = 2; i < v.Length; i += 2)
            Assert.True((v[i] - v[i - 2]).magnitude > skid.minDist);
        // The u coordinate starts at 0 and is larger at the end of the strip than at its second
        // pair.
        Assert.True(mesh.uv[0].x == 0 && mesh.uv[v.Length - 1].x > mesh.uv[3].x);
        skid.emit = false;
        Run("wait 1.1");
        // MeshFilter builds its mesh only once, so `mesh` is still the skidmark's own mesh, now
        // cleared.
        Assert.Empty(mesh.vertices);
    }

    [Fact]
    public void ChaseCameraFollowsAtItsOffsetsFacingTheBisector()
    {
        Run("click Play; wait 1");
        Transform cam = Find("MainCamera").transform;
        ChaseCamera chase = cam.GetComponent<ChaseCamera>();
        Vector3 bisector = Track.GetDirections(0) + Track.GetDirections(1);
        // The bisector is the plain sum of two perpendicular unit rows, so its length is √2, and
        // the distance is applied along that longer vector.
        Vector3 offset = Car.position + Car.forward * chase.forwardOffset - bisector * chase.distance + Vector3.up * chase.height;
        Assert.Equal(0, (offset - cam.position).magnitude, 0);
        // This maps atan2(x, z) in degrees into 0 to 360: rows +z and +x give bisector (1, 0, 1),
        // which is 45°.
        double yaw = (Math.Atan2(bisector.x, bisector.z) * 180 / Math.PI + 360) % 360;
        Assert.Equal((chase.angleX, yaw), (Math.Round(cam.rotation.eulerAngles.x), Math.Round(cam.rotation.eulerAngles.y)));
    }

    [Theory]
    [InlineData(0, "RLWheel RRWheel")]                   // Coupe, rear-wheel drive
    [InlineData(1, "FLWheel FRWheel")]                   // Hatch, front-wheel drive
    [InlineData(2, "FLWheel FRWheel RLWheel RRWheel")]   // Rally, all-wheel drive
    public void SmokeAndTheWheelsSpinningInADriftFollowTheDrivetrain(int car, string driven)
    {
        // The car is scrolled forward from the first one by `car` steps.
        Run($"click ScrollCar {car}; click Play; wait 0.5; hold; wait 0.02");
        string Holder(GameObject g) => g.transform.parent.gameObject.name;
        Assert.Equal(driven, string.Join(" ", Engine.objects.Where(g => g.name == "Smoke(Clone)").Select(Holder).Order()));
        var wheels = Engine.objects.Where(g => g.name == "Wheel(Clone)").ToList();
        var before = wheels.Select(w => w.transform.localRotation).ToList();
        Run("wait 0.02");
        // Only wheels whose rotation changed during one drifting frame are listed, and they must
        // be the driven ones.
        Assert.Equal(driven, string.Join(" ", wheels.Where((w, i) => !w.transform.localRotation.Equals(before[i])).Select(Holder).Order()));
    }

    [Fact]
    public void AnEarlyReleaseHitsTheSideWallAndOnlyABeatenBestIsSaved()
    {
        Run("click Play; wait 0.02");
        // This is the centre of the first corner square: row 1's start, moved back half a road
        // width along both directions.
        Vector3 square = Track.GetRowStartPosition(1) - (Track.GetDirections(0) + Track.GetDirections(1)) * Track.roadWidth / 2;
        TakeCorner(releaseAt: 12);
        // Releasing 12 units early makes the car crash before it reaches the square's z, into a
        // side wall.
        Assert.InRange(Find("Crash(Clone)").transform.position.z, 0, square.z);
        float best = PlayerPrefs.GetFloat("DriftScore");
        Assert.True(best > 0 && Find("NewBestText").activeSelf);
        Run("click Restart; wait 0.02");
        UntilCrash();
        // A run with no drift does not beat the best score, so the saved value stays, New Best
        // stays hidden, and this second game over prints no interstitial.
        Assert.Equal((best, false, 1), (PlayerPrefs.GetFloat("DriftScore"), Find("NewBestText").activeSelf, Printed("interstitial")));
        Run("click Restart; wait 0.02");
        UntilCrash();
        Assert.Equal(2, Printed("interstitial"));   // on the 1st, 3rd, 5th... game over
    }

    [Fact]
    public void TrackNeverDoublesBackAndItsRowsChain()
    {
        Run("click Play; wait 0.02");
        TrackGenerator track = Track;
        for (int corner = 0; corner < 30; corner++)
        {
            // Corners are passed directly here, with no driving, to grow the track 30 times.
            track.CornerPassed();
            Vector3 row = track.GetDirections(0), next = track.GetDirections(1);
            // No row ever runs towards −z, and each row is perpendicular to the next.
            Assert.True(row.z >= 0 && row.x * next.x + row.z * next.z == 0);
            // This is the span from one corner square's centre to the next; it must point along
            // the row, not against it, and its length must lie within the configured range.
            Vector3 length = track.GetRowStartPosition(2) - next * track.roadWidth / 2 - track.GetRowStartPosition(1) - row * track.roadWidth / 2;
            Assert.Equal(0, (length - row * length.magnitude).magnitude, 3);
            Assert.InRange(length.magnitude, track.minRowLength, track.maxRowLength);
        }
    }
}
