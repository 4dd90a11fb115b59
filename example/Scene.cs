/*
 * Builds the game's whole object graph in code and wires every inspector reference between the
 * scripts, then loads the engine and steps one frame. Afterwards it turns textual commands into
 * the clicks, touches, drags and typing the scripts expect. The builders must run in order because
 * later ones bind delegates to, look up, or copy objects made by earlier ones: the track comes
 * before the drift areas and cars, the cars before the race touch entries, and the main panel
 * before the shop finds its button. The public fields keep what the input helpers and ScreenText
 * need afterwards, such as the race touch trigger, the shop drag area and the canvas.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BelriniaEA;
using Cinemachine;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The game's scene, built in code as the editor would hold it: every object and inspector field
/// the scripts read. Build loads it and runs its first frame; the helpers below deliver the
/// player's clicks, touches and drags as Unity's event system would.
/// </summary>
public class Scene
{
    public GameMgr gameMgr;
    public CarMgr carMgr;
    public CarMgrAI carMgrAI;
    public DriftAreaMgr driftAreaMgr;
    public CurvySpline track;
    public PathEffectArea pathEffectArea;
    /// <summary>
    /// Control points in track order, filled by BuildTrack; BuildWorld places its blocks beside
    /// some of them.
    /// </summary>
    public List<CurvySplineSegment> trackSegments = new List<CurvySplineSegment>();
    public CurvyConnHelpper connHelpper;

    public Canvas canvas;
    public PanelMain panelMain;
    public PanelGameing panelGameing;
    public PanelGameOver panelGameOver;
    public PanelShop panelShop;
    public PanelPvpSetting panelPvpSetting;
    public PanelPvpMatch panelPvpMatch;
    public PanelPvpGameOver panelPvpGameOver;
    public PanelPvpRank panelPvpRank;
    public PanelPvpRankChange panelPvpRankChange;

    public ScrollRectController scrollRectController;
    public ScrollRectCenterProxy scrollRectCenterProxy;
    /// <summary>
    /// Fixed at four slots; BuildShop fills one shop item per slot.
    /// </summary>
    public ScrollCarItem[] shopItems = new ScrollCarItem[4];
    public EventTrigger shopDrag;

    /// <summary>
    /// Every label that Localize has given a LocalizedTextUI.
    /// </summary>
    public List<LocalizedTextUI> localizedTexts = new List<LocalizedTextUI>();
    public LocalizedText3D roadSign;
    public LocalizedImage logo;

    public DebugLog debugLog;
    public Schedule schedule;
    public List<CubeBuild> cubes = new List<CubeBuild>();
    public Light evnirmentLight;
    public Light shopCarLight;
    public DayAndNightControl dayAndNightControl;
    public GameObject carCam;

    /// <summary>
    /// Seconds per engine step, used for the first frame in Build and for every Wait.
    /// </summary>
    public const float STEP = 0.02f;
    /// <summary>
    /// Radius of every bend; each bend's six chords are derived from it.
    /// </summary>
    private const float BEND_RADIUS = 15f;

    /// <summary>
    /// Builds the scene, loads it and runs its first frame (every Start), as Unity does before
    /// the player can touch anything.
    /// </summary>
    public static Scene Build()
    {
        Engine.Reset();
        var s = new Scene();
        // GameMgr is created before anything else because later builders bind button listeners
        // such as gameMgr.StartGame to this instance and hand it to the cars and panels.
        s.gameMgr = Obj("GameMgr", null).AddComponent<GameMgr>();
        s.BuildTrack();
        s.BuildDriftAreas();
        s.BuildCars();
        s.BuildCanvas();
        s.BuildWorld();
        s.WireGameMgr();
        // Load and the first Step run only after WireGameMgr, so each script's first frame sees
        // its references already filled.
        Engine.Load();
        Engine.Step(STEP);
        return s;
    }

    // ---- input helpers --------------------------------------------------------------------

    /// <summary>
    /// Clicks the index-th active button named name (a clone "name(Clone)" matches too).
    /// </summary>
    public void Click(string name, int index = 0)
    {
        // Buttons are collected in the order Engine.Objects yields them. The index counts only
        // matches that are active in the hierarchy and have an enabled Button, so hidden copies do
        // not shift it.
        var found = new List<Button>();
        foreach (var go in Engine.Objects)
        {
            // Instantiated copies carry a (Clone) suffix; both spellings count as the same name.
            if ((go.name == name || go.name == name + "(Clone)") && go.activeInHierarchy)
            {
                var button = go.GetComponent<Button>();
                if (button != null && button.enabled)
                {
                    found.Add(button);
                }
            }
        }
        // With two matches, index 2 fails with "only 2 active buttons"; with no matches, the
        // message says none is active.
        if (index >= found.Count)
        {
            throw new InvalidOperationException(found.Count == 0
                ? "no active button named " + name
                : "only " + found.Count + " active buttons named " + name);
        }
        // Only the chosen button's interactable flag is checked, and a non-interactable button
        // throws rather than being skipped, so the index keeps its meaning.
        if (!found[index].interactable)
        {
            throw new InvalidOperationException("button " + name + " is not interactable");
        }
        // Invokes the listeners directly, as a click would, without sending any pointer events.
        found[index].onClick.Invoke();
    }

    /// <summary>
    /// The drift touch goes down; false when the touch area is off (countdown, other screens).
    /// </summary>
    public bool Down()
    {
        // The race panel and its touch object can be inactive, as the panel is when built; Fire
        // then returns false and nothing is sent.
        return Fire(panelGameing.eventTrigger, EventTriggerType.PointerDown);
    }

    public bool Up()
    {
        return Fire(panelGameing.eventTrigger, EventTriggerType.PointerUp);
    }

    /// <summary>
    /// Drags dx screen pixels across the shop's preview area; false when the shop is closed.
    /// </summary>
    public bool Drag(float dx)
    {
        // The shop counts as closed when the drag area's object is inactive, as it is while
        // PanelShop is inactive; nothing is fired then.
        if (!shopDrag.gameObject.activeInHierarchy)
        {
            return false;
        }
        // The pointer is set before each event, so a handler reading Input.mousePosition sees a
        // press at the screen centre and then a move of dx pixels. For example, dx 200 moves from
        // the centre x to the centre x plus 200.
        Input.mousePosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        Fire(shopDrag, EventTriggerType.PointerDown);
        Input.mousePosition = new Vector3(Screen.width * 0.5f + dx, Screen.height * 0.5f, 0f);
        Fire(shopDrag, EventTriggerType.Drag);
        return true;
    }

    public void Type(string name, string text)
    {
        // The first active object with this name and an InputField receives the text; later
        // matches are ignored.
        foreach (var go in Engine.Objects)
        {
            var input = go.GetComponent<InputField>();
            if ((go.name == name || go.name == name + "(Clone)") && go.activeInHierarchy && input != null)
            {
                // Sets the field's text directly; no keystrokes are simulated.
                input.text = text;
                return;
            }
        }
        throw new InvalidOperationException("no active input field named " + name);
    }

    public void Wait(float seconds)
    {
        // Time advances in the same STEP-sized frames that Build used for the first frame.
        Engine.Run(seconds, STEP);
    }

    public void Network(bool on)
    {
        // Switching on reports a local-network connection; switching off reports none.
        Application.internetReachability = on ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
    }

    public void Language(string lang)
    {
        SystemLanguage language;
        // The parse ignores case, so "french" and "French" both name SystemLanguage.French.
        if (!Enum.TryParse(lang, true, out language))
        {
            throw new ArgumentException("unknown language " + lang);
        }
        Localization.Instance.ChangeLanguage(language);
    }

    /// <summary>
    /// Each active panel's name, then each visible non-empty text (or input field) below it as
    /// "path: text".
    /// </summary>
    public string ScreenText()
    {
        var sb = new StringBuilder();
        var root = canvas.transform;
        // Each direct child of the canvas is treated as a panel; inactive panels and everything
        // under them are left out.
        for (int i = 0; i < root.childCount; i++)
        {
            var panel = root.GetChild(i);
            if (panel.gameObject.activeInHierarchy)
            {
                sb.AppendLine("[" + panel.name + "]");
                AppendTexts(panel, string.Empty, sb);
            }
        }
        return sb.ToString();
    }

    private static void AppendTexts(Transform t, string path, StringBuilder sb)
    {
        // Walks the subtree depth-first in child order and builds paths relative to the panel,
        // such as "lifeNode/num_life". Inactive branches are skipped entirely.
        for (int i = 0; i < t.childCount; i++)
        {
            var child = t.GetChild(i);
            if (!child.gameObject.activeInHierarchy)
            {
                continue;
            }
            string childPath = path + child.name;
            var text = child.GetComponent<Text>();
            var input = child.GetComponent<InputField>();
            // An enabled Text wins; otherwise an InputField's text is shown. A disabled Text with
            // no InputField shows nothing.
            string shown = text != null && text.enabled ? text.text : input != null ? input.text : null;
            if (!string.IsNullOrEmpty(shown))
            {
                sb.AppendLine("  " + childPath + ": " + shown);
            }
            // Recursion continues under every active child, whether or not it showed text, so a
            // button's label appears as "btn_play/text: PLAY".
            AppendTexts(child, childPath + "/", sb);
        }
    }

    private static bool Fire(EventTrigger trigger, EventTriggerType type)
    {
        // An inactive or disabled trigger receives nothing and reports false, which Down and Up
        // pass on.
        if (!trigger.enabled || !trigger.gameObject.activeInHierarchy)
        {
            return false;
        }
        // Every entry of the requested type is invoked, in list order. Each one receives a fresh
        // BaseEventData, which the wrappers from AddEntry ignore.
        foreach (var entry in trigger.triggers)
        {
            if (entry.eventID == type)
            {
                entry.callback.Invoke(new BaseEventData());
            }
        }
        return true;
    }

    // ---- the track ------------------------------------------------------------------------

    /// <summary>
    /// Straights and 90-degree bends (+ right, - left) of radius 15, a point every 15 degrees:
    /// about 700 units, 70 s at speed 10. Regions are laid by distance, several seconds apart.
    /// </summary>
    private void BuildTrack()
    {
        // The spline and the region list share one root object; the control points become its
        // children below.
        var go = Obj("Track", null);
        track = go.AddComponent<CurvySpline>();
        pathEffectArea = go.AddComponent<PathEffectArea>();

        // Even entries are straight lengths and odd ones are bend angles in degrees, so the plan
        // starts and ends with a straight and has six bends.
        float[] plan = { 100, 90, 80, -90, 80, -90, 60, 90, 80, 90, 60, -90, 100 };
        var points = new List<Vector3> { Vector3.zero };
        var bends = new List<float>();
        Vector3 pos = Vector3.zero;
        // Heading 0 runs along +z and heading 90 along +x, as Dir computes, so a positive angle
        // turns toward +x.
        float heading = 0f;
        float dist = 0f;
        for (int i = 0; i < plan.Length; i++)
        {
            if (i % 2 == 0)
            {
                // A straight adds only its end point.
                pos += Dir(heading) * plan[i];
                dist += plan[i];
                points.Add(pos);
                continue;
            }
            float begin = dist;
            // Each bend is split into six steps. An angle of 90 gives 15 degrees per step, and the
            // chord 2 * 15 * sin(7.5 degrees) is about 3.92, so a bend adds about 23.5 units,
            // close to the 23.56 of the true arc.
            float step = plan[i] / 6f;
            float chord = 2f * BEND_RADIUS * Mathf.Sin(Mathf.Abs(step) * 0.5f * Mathf.Deg2Rad);
            for (int k = 0; k < 6; k++)
            {
                // Moving along the half-turned heading puts each point on the circle, because a
                // chord's direction is the average of the headings at its two ends.
                pos += Dir(heading + step * 0.5f) * chord;
                heading += step;
                dist += chord;
                points.Add(pos);
            }
            // Bend midpoints are measured by distance: the first bend spans about 100 to 123.5,
            // giving 111.7. The six midpoints come to about 111.7, 215.2, 318.7, 402.2, 505.7 and
            // 589.2, and the whole track to about 701.
            bends.Add((begin + dist) * 0.5f);
        }
        // The track has 44 control points: the start, 7 straight ends and 6 points for each of the
        // 6 bends, named CP0000 to CP0043 so the names sort in order.
        for (int i = 0; i < points.Count; i++)
        {
            var cp = Obj("CP" + i.ToString("D4"), go.transform);
            cp.transform.localPosition = points[i];
            trackSegments.Add(cp.AddComponent<CurvySplineSegment>());
        }

        // Index 3 is the second point of the first bend; Count - 4, index 40, is the fourth point
        // of the last bend.
        connHelpper = trackSegments[3].gameObject.AddComponent<CurvyConnHelpper>();
        connHelpper.nextList = new[] { trackSegments[trackSegments.Count - 4] };

        // Every region is given as a fraction of the total length dist, so Area(60, 78, 701) is
        // about 0.086 to 0.111. An area spans 10 units on each side of every bend midpoint.
        // Between bends, the regions alternate between single positions and 18-unit areas.
        var cfgs = pathEffectArea.cfgs;
        cfgs.Add(Area(60, 78, dist));
        cfgs.Add(Area(bends[0] - 10, bends[0] + 10, dist));
        cfgs.Add(new PathEffectRegion((bends[0] + bends[1]) * 0.5f / dist));
        cfgs.Add(Area(bends[1] - 10, bends[1] + 10, dist));
        cfgs.Add(Area((bends[1] + bends[2]) * 0.5f - 9, (bends[1] + bends[2]) * 0.5f + 9, dist));
        cfgs.Add(Area(bends[2] - 10, bends[2] + 10, dist));
        cfgs.Add(new PathEffectRegion((bends[2] + bends[3]) * 0.5f / dist));
        cfgs.Add(Area(bends[3] - 10, bends[3] + 10, dist));
        cfgs.Add(Area((bends[3] + bends[4]) * 0.5f - 9, (bends[3] + bends[4]) * 0.5f + 9, dist));
        cfgs.Add(Area(bends[4] - 10, bends[4] + 10, dist));
        cfgs.Add(new PathEffectRegion((bends[4] + bends[5]) * 0.5f / dist));
        cfgs.Add(Area(bends[5] - 10, bends[5] + 10, dist));
        // The stop line sits 40 units past the last bend's midpoint, about 629 of 701, or 0.90.
        // The final single position is 75 units past it, about 0.95, so both stay inside the
        // track.
        var stop = new PathEffectRegion((bends[5] + 40) / dist);
        stop.type = PathEffectRegion.RegionType.stopLine;
        cfgs.Add(stop);
        cfgs.Add(new PathEffectRegion((bends[5] + 75) / dist));
    }

    private static Vector3 Dir(float heading)
    {
        // Returns a unit vector on the ground plane: heading 0 gives (0,0,1) and heading 90 gives
        // (1,0,0).
        return new Vector3(Mathf.Sin(heading * Mathf.Deg2Rad), 0f, Mathf.Cos(heading * Mathf.Deg2Rad));
    }

    private static PathEffectRegion Area(float from, float to, float length)
    {
        // Converts distances from the start into fractions of length, the form in which these
        // regions are built here.
        return new PathEffectRegion(from / length, to / length);
    }

    private void BuildDriftAreas()
    {
        // The generator reads the track through its path input; the shape input is added but given
        // no spline here.
        var generator = Obj("CurvyGenerator", null).AddComponent<CurvyGenerator>();
        driftAreaMgr = Obj("DriftAreaMgr", null).AddComponent<DriftAreaMgr>();
        driftAreaMgr.curvyGenerator = generator;
        driftAreaMgr.inputSplinePath = generator.AddModule<InputSplinePath>();
        driftAreaMgr.inputSplinePath.Spline = track;
        driftAreaMgr.inputSplineShape = generator.AddModule<InputSplineShape>();
        driftAreaMgr.material = new Material { name = "DriftArea" };
        // Built inactive, like the other effect and marker objects.
        driftAreaMgr.stopLineObj = Obj("StopLineObj", null, false);
        driftAreaMgr.MaxShowCnt = 3;
    }

    // ---- the cars -------------------------------------------------------------------------

    private void BuildCars()
    {
        var go = Obj("CarMgr", null);
        carMgr = go.AddComponent<CarMgr>();
        carMgrAI = Obj("CarMgrAI", null).AddComponent<CarMgrAI>();

        // Player and AI managers follow the same spline at the same speed; only the player manager
        // receives the camera, effects and drift areas.
        carMgr.Spline = track;
        carMgr.Speed = 10;
        carMgr.checkOffset = 2;
        carMgr.gameMgr = gameMgr;
        carMgr.driftAreaMgr = driftAreaMgr;
        carMgr.carMgrAI = carMgrAI;
        // The camera pivot and waitlook are children of CarMgr, placed behind and above it and
        // tilted down by 20 and 15 degrees.
        var pivot = Obj("CameraPivot", go.transform);
        pivot.transform.localPosition = new Vector3(0, 3, -6);
        pivot.transform.localRotation = Quaternion.Euler(20, 0, 0);
        carMgr.camerRotate = pivot.AddComponent<Animator>();
        carMgr.cinemachine = Obj("CM vcam", pivot.transform).AddComponent<CinemachineVirtualCamera>();
        var wait = Obj("waitlook", go.transform);
        wait.transform.localPosition = new Vector3(0, 4, -9);
        wait.transform.localRotation = Quaternion.Euler(15, 0, 0);
        carMgr.waitlook = wait.transform;
        carMgr.stopLine = Obj("stopLine", go.transform, false);
        carMgr.trail1 = Obj("trail1", go.transform).AddComponent<TrailRenderer>();
        carMgr.trail2 = Obj("trail2", go.transform).AddComponent<TrailRenderer>();
        carMgr.driftAudio = Obj("driftAudio", go.transform, false);
        carMgr.driftAudio.AddComponent<AudioSource>();
        // Effect objects start inactive, so they show only when the scripts switch them on.
        carMgr.effectRoad = new[] { Obj("effectRoad0", go.transform, false), Obj("effectRoad1", go.transform, false) };
        carMgr.effectFly = Obj("effectFly", go.transform, false);
        carMgr.hitLineEffect = new[] { Obj("hitLine1", go.transform, false), Obj("hitLine2", go.transform, false), Obj("hitLine3", go.transform, false) };
        carMgr.UIShadow = Obj("UIShadow", go.transform);

        carMgrAI.Spline = track;
        carMgrAI.Speed = 10;
        carMgrAI.checkOffset = 2;
        carMgrAI.gameMgr = gameMgr;

        // Four player cars and four AI cars, each an inactive root object.
        gameMgr.carDataList = new CarData[4];
        gameMgr.carDataListAI = new CarData[4];
        for (int i = 0; i < 4; i++)
        {
            gameMgr.carDataList[i] = MakeCar("Car" + i);
            gameMgr.carDataListAI[i] = MakeCar("CarAI" + i);
        }
    }

    private static CarData MakeCar(string name)
    {
        // The car root starts inactive while its body and wheels are active children, so they show
        // once the root is switched on.
        var go = Obj(name, null, false);
        var car = go.AddComponent<CarData>();
        var body = Obj("body", go.transform);
        car.body = body.AddComponent<MeshRenderer>();
        // CarRun sits on the body, next to the renderer, not on the car root.
        body.AddComponent<CarRun>();
        car.wheelFL = Obj("wheelFL", go.transform);
        car.wheelFR = Obj("wheelFR", go.transform);
        car.effectCar = new[] { Obj("effectCar0", go.transform, false), Obj("effectCar1", go.transform, false) };
        car.effectSmoke = Obj("effectSmoke", go.transform, false);
        return car;
    }

    // ---- the UI ---------------------------------------------------------------------------

    private void BuildCanvas()
    {
        var go = Obj("Canvas", null);
        canvas = go.AddComponent<Canvas>();
        // The UI camera is a separate root object, not a child of the canvas, so ScreenText never
        // lists it as a panel.
        canvas.worldCamera = Obj("UICamera", null).AddComponent<Camera>();
        var root = go.transform;
        // Panels are added in this order, which is also the order ScreenText prints them in.
        // BuildShop must follow BuildMain because it finds PanelMain's btn_shop.
        BuildMain(root);
        BuildGameing(root);
        BuildGameOver(root);
        BuildShop(root);
        BuildPvpSetting(root);
        BuildPvpMatch(root);
        BuildPvpGameOver(root);
        BuildPvpRank(root);
        BuildPvpRankChange(root);
        // Added after BuildShop because it copies the controller that BuildShop creates.
        scrollRectCenterProxy = go.AddComponent<ScrollRectCenterProxy>();
        scrollRectCenterProxy.scrollRectController = scrollRectController;
    }

    private void BuildMain(Transform root)
    {
        var go = Ui("PanelMain", root);
        var p = panelMain = go.AddComponent<PanelMain>();
        p.gameMgr = gameMgr;
        p.coin = Label("coin", go.transform, "0");
        logo = Ui("logo", go.transform).AddComponent<Image>().gameObject.AddComponent<LocalizedImage>();
        logo.languageId = "logo";
        // Localize works on the button's label child, so these buttons need a non-null label.
        Localize(Btn("btn_play", go.transform, "PLAY", gameMgr.StartGame), "play");
        // The shop button gets its listener later, from BuildShop, once PanelShop exists.
        Localize(Btn("btn_shop", go.transform, "SHOP", null), "shop");
        Localize(Btn("btn_pvp", go.transform, "PVP", p.StartPvpMatch), "pvp");
        Localize(Btn("btn_rank", go.transform, "RANKING", p.StartPvpRank), "rank");
        // This button has no label, so it has no text child; its Image is handed to the panel as
        // sound.
        p.sound = Btn("btn_sound", go.transform, null, p.ChangeSoundStat).GetComponent<Image>();
        p.soundOn = SpriteObj("soundOn", go.transform);
        p.soundOff = SpriteObj("soundOff", go.transform);
        p.sound3 = SpriteObj("sound3", go.transform);
        // The tips node starts hidden, with an empty text child.
        p.tips = Ui("tips", go.transform, false);
        Label("text", p.tips.transform, string.Empty);
    }

    private void BuildGameing(Transform root)
    {
        // The race panel starts inactive, so Down and Up report false until something activates
        // it.
        var go = Ui("PanelGameing", root, false);
        var p = panelGameing = go.AddComponent<PanelGameing>();
        p.gameMgr = gameMgr;
        p.PVP_TIME = 75;
        p.audio_cutdown = go.AddComponent<AudioSource>();
        var touch = Ui("touch", go.transform);
        p.touchImg = touch.AddComponent<Image>();
        p.eventTrigger = touch.AddComponent<EventTrigger>();
        // Touches on this area go straight to the player's car manager.
        AddEntry(p.eventTrigger, EventTriggerType.PointerDown, carMgr.OnTouchDown);
        AddEntry(p.eventTrigger, EventTriggerType.PointerUp, carMgr.OnTouchUp);
        p.text = Label("countdown", go.transform, string.Empty);

        var life = Ui("lifeNode", go.transform);
        life.AddComponent<Image>();
        p.lifeNode = life.transform;
        Label("label", life.transform, "LIFE");
        p.num_life = Label("num_life", life.transform, string.Empty);
        // num_lifeMove starts hidden, as do the time node, the combo labels, the drift score, both
        // player nodes and the verdict texts below.
        p.num_lifeMove = Label("num_lifeMove", life.transform, string.Empty, false);
        p.effect_life = Ui("effect_life", life.transform, false);
        var time = Ui("pvpTimeNode", go.transform, false);
        time.AddComponent<Image>();
        p.pvpTimeNode = time.transform;
        p.num_time = Label("num_time", time.transform, string.Empty);

        p.num_combo = Label("num_combo", go.transform, string.Empty, false);
        p.num_comboMove = Label("num_comboMove", go.transform, string.Empty, false);
        p.driftscore = Label("driftscore", go.transform, string.Empty, false);
        var total = Ui("totalNode", go.transform);
        Label("label", total.transform, "SCORE");
        p.totalscore = Label("totalscore", total.transform, "0");
        p.nodeMe = PlayerNode("nodeMe", go.transform, false, "name", "score");
        p.nodeOther = PlayerNode("nodeOther", go.transform, false, "name", "score");
        p.comboEffect = new[] { Ui("comboEffect1", go.transform, false), Ui("comboEffect2", go.transform, false), Ui("comboEffect3", go.transform, false) };

        // Only the GameObjects of these verdict labels are kept; the labels start inactive.
        p.txt_toosoon = Label("txt_toosoon", go.transform, "TOO SOON", false).gameObject;
        p.txt_toolate = Label("txt_toolate", go.transform, "TOO LATE", false).gameObject;
        p.txt_miss = Label("txt_miss", go.transform, "MISS", false).gameObject;
        p.txt_combolsot = Label("txt_combolsot", go.transform, "COMBO LOST", false).gameObject;
        p.txt_combo = Label("txt_combo", go.transform, "COMBO", false).gameObject;
        p.txt_perfect = Label("txt_perfect", go.transform, "PERFECT", false).gameObject;

        p.N2Val = Ui("N2Val", go.transform).AddComponent<Image>();
        Btn("btn_n2", go.transform, "N2", p.SpeedN2);
    }

    private void BuildGameOver(Transform root)
    {
        var go = Ui("PanelGameOver", root, false);
        var p = panelGameOver = go.AddComponent<PanelGameOver>();
        p.gameMgr = gameMgr;
        var title = Label("title", go.transform, "GAME OVER");
        Localize(title, "gameover");
        p.title = title.gameObject;
        p.whyText = Label("why", go.transform, string.Empty);
        // btn_revive lives inside timeNode, which starts inactive, so Click cannot reach it until
        // timeNode is shown.
        p.timeNode = Ui("timeNode", go.transform, false);
        p.c = Ui("ring", p.timeNode.transform).AddComponent<Image>();
        p.time = Label("time", p.timeNode.transform, string.Empty);
        Btn("btn_revive", p.timeNode.transform, "CONTINUE (AD)", p.ShowAds);
        p.coinNode = Ui("coinNode", go.transform);
        Label("label", p.coinNode.transform, "COINS");
        p.coinTxt = Label("coin", p.coinNode.transform, string.Empty);
        p.btn_restart = Btn("btn_restart", go.transform, "RESTART", gameMgr.BackToMenu).gameObject;
        // SHARE is built without a listener, so clicking it invokes nothing.
        p.btn_share = Btn("btn_share", go.transform, "SHARE", null).gameObject;
    }

    private void BuildShop(Transform root)
    {
        var go = Ui("PanelShop", root, false);
        var p = panelShop = go.AddComponent<PanelShop>();
        p.canvas = canvas;
        p.gameMgr = gameMgr;
        p.carMgr = carMgr;
        p.unlock = go.AddComponent<AudioSource>();
        // Drag presses and drags on this trigger; its two entries route to the panel's OnTouch and
        // OnDrag.
        shopDrag = Ui("drag_area", go.transform).AddComponent<EventTrigger>();
        AddEntry(shopDrag, EventTriggerType.PointerDown, p.OnTouch);
        AddEntry(shopDrag, EventTriggerType.Drag, p.OnDrag);

        var scroll = Ui("scroll", go.transform);
        scrollRectController = p.scrollRectController = scroll.AddComponent<ScrollRectController>();
        var content = Ui("content", scroll.transform);
        scrollRectController.content = (RectTransform)content.transform;
        // Four items, 300 units apart along x under one content object. All are named car_item, so
        // Click picks one by index.
        for (int i = 0; i < shopItems.Length; i++)
        {
            var item = Ui("car_item", content.transform);
            item.transform.localPosition = new Vector3(i * 300, 0, 0);
            var sci = shopItems[i] = item.AddComponent<ScrollCarItem>();
            sci.scrollRectController = scrollRectController;
            Ui("bg", item.transform).AddComponent<Image>();
            Ui("lock", item.transform).AddComponent<Image>();
            Ui("car", item.transform).AddComponent<Image>();
            // Each item is also a button whose click goes to its own ScrollCarItem.
            item.AddComponent<Button>().onClick.AddListener(sci.OnTouch);
        }

        Label("label_coin", go.transform, "COINS");
        p.totalCoin = Label("totalCoin", go.transform, "0");
        Label("label_life", go.transform, "LIFE");
        p.carLife = Label("carLife", go.transform, string.Empty);
        Label("label_speed", go.transform, "SPEED");
        p.carSpeed = Label("carSpeed", go.transform, string.Empty);
        // An empty label, unlike null, still creates child 0, which the next line reads to get the
        // button's Text.
        p.btn_coin = Btn("btn_coin", go.transform, string.Empty, p.UnlockCarByCoin);
        p.btn_coin_text = p.btn_coin.transform.GetChild(0).GetComponent<Text>();
        p.btn_ads = Btn("btn_ads", go.transform, string.Empty, p.UnlockCarByAds);
        p.btn_ads_text = p.btn_ads.transform.GetChild(0).GetComponent<Text>();
        Btn("btn_testcoin", go.transform, "TEST +1000", p.TestCoin);
        Btn("btn_testwatch", go.transform, "TEST WATCH", p.TestWatch);
        Btn("btn_close", go.transform, "CLOSE", p.Close);
        // Relies on BuildMain having made btn_shop; Find with a plain name looks only at
        // PanelMain's direct children.
        panelMain.transform.Find("btn_shop").GetComponent<Button>().onClick.AddListener(p.Open);
    }

    private void BuildPvpSetting(Transform root)
    {
        var go = Ui("PanelPvpSetting", root, false);
        var p = panelPvpSetting = go.AddComponent<PanelPvpSetting>();
        p.gameMgr = gameMgr;
        Label("title", go.transform, "YOUR NAME AND ICON");
        // The InputField and the Animator share one object, which Type finds as input_name.
        var input = Ui("input_name", go.transform);
        p.input = input.AddComponent<InputField>();
        p.animator = input.AddComponent<Animator>();
        var icon = Btn("btn_icon", go.transform, null, p.ShowIconList);
        p.icon = icon.GetComponent<Image>();
        var list = Ui("iconList", go.transform);
        var viewport = Ui("viewport", list.transform);
        p.scorllContent = Ui("content", viewport.transform);
        // A single icon item with neither label nor listener, handed to the panel as its template
        // Image.
        var template = Btn("icon_item", p.scorllContent.transform, null, null);
        p.ImageItemTemplete = template.GetComponent<Image>();
        // SAVE is built without a listener.
        p.button_Save = Btn("btn_save", go.transform, "SAVE", null);
    }

    private void BuildPvpMatch(Transform root)
    {
        var go = Ui("PanelPvpMatch", root, false);
        var p = panelPvpMatch = go.AddComponent<PanelPvpMatch>();
        p.gameMgr = gameMgr;
        p.tile = Label("title", go.transform, string.Empty);
        p.time = Label("time", go.transform, string.Empty);
        p.iconMe = Ui("iconMe", go.transform).AddComponent<Image>();
        p.nameMe = Label("nameMe", go.transform, string.Empty);
        p.iconOther = Ui("iconOther", go.transform).AddComponent<Image>();
        p.nameOther = Label("nameOther", go.transform, string.Empty);
        p.spriteOtherDft = MakeSprite("unknown");
        // CANCEL only hides this panel.
        p.cancel = Btn("btn_cancel", go.transform, "CANCEL", () => go.SetActive(false));
    }

    private void BuildPvpGameOver(Transform root)
    {
        var go = Ui("PanelPvpGameOver", root, false);
        var p = panelPvpGameOver = go.AddComponent<PanelPvpGameOver>();
        p.gameMgr = gameMgr;
        p.win = Label("win", go.transform, "YOU WIN", false).gameObject;
        p.lose = Label("lose", go.transform, "YOU LOSE", false).gameObject;
        // Both player nodes get one empty label per row name, in this order.
        string[] rows = { "name", "score", "driftval", "comboval", "toosoonval", "toolateval", "missval" };
        p.meNode = PlayerNode("meNode", go.transform, true, rows);
        p.otherNode = PlayerNode("otherNode", go.transform, true, rows);
        p.btn_restart = Btn("btn_restart", go.transform, "RESTART", gameMgr.BackToMenu).gameObject;
        p.btn_share = Btn("btn_share", go.transform, "SHARE", null).gameObject;
    }

    private void BuildPvpRank(Transform root)
    {
        var go = Ui("PanelPvpRank", root, false);
        var p = panelPvpRank = go.AddComponent<PanelPvpRank>();
        p.gameMgr = gameMgr;
        Label("title", go.transform, "RANKING");
        p.icon = Ui("icon", go.transform).AddComponent<RawImage>();
        p.nameStr = Label("name", go.transform, string.Empty);
        p.scoreStr = Label("score", go.transform, string.Empty);
        p.rankStr = Label("rank", go.transform, string.Empty);
        p.scorellContent = Ui("rows", go.transform);
        // The single row serves as scorellItem0; its rank label holds a medal image.
        var row = p.scorellItem0 = Ui("row", p.scorellContent.transform);
        var rank = Label("rank", row.transform, string.Empty);
        Ui("medal", rank.transform).AddComponent<Image>();
        Label("name", row.transform, string.Empty);
        Ui("icon", row.transform).AddComponent<RawImage>();
        p.color1 = new Color(1f, 0.84f, 0f);
        p.color2 = new Color(0.75f, 0.75f, 0.75f);
        p.rank1 = MakeSprite("rank1");
        p.rank2 = MakeSprite("rank2");
        p.rank3 = MakeSprite("rank3");
        Btn("btn_rank_close", go.transform, "CLOSE", () => go.SetActive(false));
    }

    private void BuildPvpRankChange(Transform root)
    {
        var go = Ui("PanelPvpRankChange", root, false);
        var p = panelPvpRankChange = go.AddComponent<PanelPvpRankChange>();
        p.gameMgr = gameMgr;
        p.icon = Ui("icon", go.transform).AddComponent<RawImage>();
        p.name = Label("name", go.transform, string.Empty);
        p.rank = Label("rank", go.transform, string.Empty);
        p.up = Ui("up", go.transform, false);
        Label("offset", p.up.transform, string.Empty);
        Label("label", p.up.transform, "RANK UP");
        p.down = Ui("down", go.transform, false);
        Label("offset", p.down.transform, string.Empty);
        Label("label", p.down.transform, "RANK DOWN");
        // Like the ranking's CLOSE button, OK only hides its own panel.
        Btn("btn_change_close", go.transform, "OK", () => go.SetActive(false));
    }

    // ---- the rest of the world ------------------------------------------------------------

    private void BuildWorld()
    {
        debugLog = Obj("DebugLog", null).AddComponent<DebugLog>();
        debugLog.fb_GUISkin = new GUISkin();
        schedule = Obj("Schedule", null).AddComponent<Schedule>();

        // Six blocks, one beside every fifth control point (0, 5, ..., 25), offset 20 units in x
        // and scaled by 4.
        var blocks = Obj("Blocks", null);
        for (int i = 0; i < 6; i++)
        {
            var block = Obj("Block" + i, blocks.transform);
            // Uses the control point's world position; Blocks sits at the origin, so this is also
            // the block's world position.
            block.transform.localPosition = trackSegments[i * 5].transform.position + new Vector3(20, 0, 0);
            block.transform.localScale = new Vector3(4, 4, 4);
            cubes.Add(block.AddComponent<CubeBuild>());
        }

        var sign = Obj("RoadSign", null);
        sign.transform.localPosition = new Vector3(0, 0.1f, 20);
        sign.AddComponent<TextMesh>();
        roadSign = sign.AddComponent<LocalizedText3D>();
        roadSign.languageId = "road";

        evnirmentLight = Obj("EnvironmentLight", null).AddComponent<Light>();
        shopCarLight = Obj("ShopCarLight", null).AddComponent<Light>();
        // The shop light starts off and the car camera inactive; the panel receives both below.
        shopCarLight.enabled = false;
        dayAndNightControl = Obj("DayAndNightControl", null).AddComponent<DayAndNightControl>();
        carCam = Obj("CarCam", null, false);
        carCam.AddComponent<Camera>();

        // Assigned here because BuildShop runs before these lights and the camera exist.
        panelShop.ShopCarLight = shopCarLight;
        panelShop.evnirmentLight = evnirmentLight;
        panelShop.dayAndNightControl = dayAndNightControl;
        panelShop.carCam = carCam;
    }

    private void WireGameMgr()
    {
        // Runs after every builder, so each reference assigned here is already set.
        gameMgr.carMgr = carMgr;
        gameMgr.carMgrAI = carMgrAI;
        gameMgr.driftAreaMgr = driftAreaMgr;
        gameMgr.panelMain = panelMain;
        gameMgr.panelGameing = panelGameing;
        gameMgr.panelGameOver = panelGameOver;
        gameMgr.panelPvpSetting = panelPvpSetting;
        gameMgr.panelPvpMatch = panelPvpMatch;
        gameMgr.panelPvpGameOver = panelPvpGameOver;
        gameMgr.panelPvpRank = panelPvpRank;
        gameMgr.panelPvpRankChange = panelPvpRankChange;
        // Eight icon sprites, named icon0 to icon7.
        gameMgr.iconList = new Sprite[8];
        for (int i = 0; i < gameMgr.iconList.Length; i++)
        {
            gameMgr.iconList[i] = MakeSprite("icon" + i);
        }
        gameMgr.LIFE_MAX = 3;
        // The AI manager also receives the race panel.
        carMgrAI.panelGameing = panelGameing;
    }

    // ---- small builders -------------------------------------------------------------------

    private static GameObject Obj(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        Place(go, parent, active);
        return go;
    }

    private static GameObject Ui(string name, Transform parent, bool active = true)
    {
        // The RectTransform is given at creation, so the object has a UI transform from the start;
        // the cast of content in BuildShop relies on it.
        var go = new GameObject(name, typeof(RectTransform));
        Place(go, parent, active);
        return go;
    }

    private static void Place(GameObject go, Transform parent, bool active)
    {
        if (parent != null)
        {
            // With worldPositionStays false, the local position, rotation and scale stay as they
            // are under the new parent.
            go.transform.SetParent(parent, false);
        }
        // Activation is set after parenting, so activeInHierarchy also follows the parent's state.
        go.SetActive(active);
    }

    private static Text Label(string name, Transform parent, string text, bool active = true)
    {
        var label = Ui(name, parent, active).AddComponent<Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// A button with an Image, its label (child 0, "text") when label is not null and a listener.
    /// </summary>
    private static Button Btn(string name, Transform parent, string label, UnityAction action)
    {
        var go = Ui(name, parent);
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        // Only a non-null label adds the text child, always as child 0 because it is the first
        // child added; string.Empty still adds one.
        if (label != null)
        {
            Label("text", go.transform, label);
        }
        if (action != null)
        {
            button.onClick.AddListener(action);
        }
        return button;
    }

    private void Localize(Component label, string languageId)
    {
        // For a button, the label is its child 0; any other component is localized on its own
        // object.
        var go = label is Button ? label.transform.GetChild(0).gameObject : label.gameObject;
        // Kept in localizedTexts so every localized label can be reached from the scene.
        var localized = go.AddComponent<LocalizedTextUI>();
        localized.languageId = languageId;
        localizedTexts.Add(localized);
    }

    private static GameObject PlayerNode(string name, Transform parent, bool active, params string[] rows)
    {
        var go = Ui(name, parent, active);
        go.AddComponent<Image>();
        foreach (var row in rows)
        {
            Label(row, go.transform, string.Empty);
        }
        return go;
    }

    private static void AddEntry(EventTrigger trigger, EventTriggerType type, UnityAction action)
    {
        var entry = new EventTrigger.Entry { eventID = type };
        // The event data is dropped so that parameterless handlers can be attached.
        entry.callback.AddListener(data => action());
        trigger.triggers.Add(entry);
    }

    private static SpriteRenderer SpriteObj(string name, Transform parent)
    {
        var renderer = Obj(name, parent).AddComponent<SpriteRenderer>();
        renderer.sprite = MakeSprite(name);
        return renderer;
    }

    private static Sprite MakeSprite(string name)
    {
        // A 1 by 1 texture named after the sprite, with a centred pivot; only the name tells these
        // sprites apart.
        return Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
    }
}
