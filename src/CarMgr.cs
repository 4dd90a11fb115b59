/*
 * Drives the player's car along a Curvy spline and turns touch presses into drift judgements. Each
 * LateUpdate scans driftAreaMgr.show for the next unused area and keeps it in effectAreaCurIn. It
 * then compares the car's AbsolutePosition with that area's from and to, widened by checkOffset,
 * to raise the timing delegates (too soon, too late, miss, combo, drift line). OnTouchDown and
 * OnTouchUp read and change the same area and isTouchDown, so a press made before an area is
 * reached is replayed when the car enters the area. StartWait, StartRun, StopRun, ContinueRunReset
 * and StopPvp move the car between idle, running and stopping, and ChangeCar must have chosen a
 * CarData before any of them runs.
 */
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using UnityEngine;
using UnityEngine.Rendering;

public class CarMgr : SplineController
{
    /// <summary>
    /// Told through OnPvpFinish once the PvP stop ramp ends.
    /// </summary>
    public GameMgr gameMgr;
    /// <summary>
    /// Source of the drift areas; an area the car finishes is removed from its show list and passed
    /// to BackToCahce, and then the generator is refreshed.
    /// </summary>
    public DriftAreaMgr driftAreaMgr;

    /// <summary>
    /// The selected car; its body, front wheels and effect objects are what the turn, drift and
    /// boost methods animate. It is null until ChangeCar is called.
    /// </summary>
    private CarData carData;
    
    /// <summary>
    /// Parented to the car while running and detached in StopRun, so it stays in the world where
    /// the car stopped.
    /// </summary>
    public GameObject stopLine;
    public Transform waitlook;
    public TrailRenderer trail1;
    public TrailRenderer trail2;

    public GameObject driftAudio;
    public GameObject[] effectRoad;
    public GameObject effectFly;
    public GameObject[] hitLineEffect;

    public GameObject UIShadow;

    public CinemachineVirtualCamera cinemachine;
    /// <summary>
    /// Dutch-roll ramp state read by Update; while cinemachineRotateToTimeMax is 0 the ramp does
    /// nothing.
    /// </summary>
    private float cinemachineRotateFrom;
    private float cinemachineRotateTo;
    private float cinemachineRotateToTimeMax = 0f;
    private float cinemachineRotateToTime;
    /// <summary>
    /// Its transform is the camera rig; the turn and boost tweens move it relative to nomarlPos and
    /// nomarlRotate.
    /// </summary>
    public Animator camerRotate;

    /// <summary>
    /// True from a turn until ResetTurn; it blocks a second turn and lets ResetTurn skip its work
    /// when nothing is turning.
    /// </summary>
    private bool isTurning = false;
    /// <summary>
    /// Base speed captured from Speed in Start; boosts multiply it, and SetInitSpeed or ResetSpeed
    /// can replace it.
    /// </summary>
    private float initSpeed;

    /// <summary>
    /// Rest pose of the camera rig, set by SetCameraNomarlInfo; the tweens in ResetTurn, StopRun,
    /// ResetSpeed and OnFly return the camera to these values.
    /// </summary>
    private Vector3 nomarlPos;
    private Quaternion nomarlRotate;

    public CarMgrAI carMgrAI;

    /// <summary>
    /// Keeps boosts from stacking in OnSpeed; only ResetSpeed clears it.
    /// </summary>
    private bool isSpeeding = false;

    public delegate void D_Event();
    public delegate void D_OnEnter(float turnDir);
    public delegate void D_OnLine(int lineIdx);
    public D_OnEnter OnDriftBegin;
    public D_Event OnDrift;
    public D_Event OnDriftEnd;
    public D_OnLine OnDriftLine;

    public D_Event OnEnterCombo;
    public D_Event OnOutCombo;
    public D_Event OnComboLost;
    
    public D_Event OnToSoon;
    public D_Event OnToLate;
    public D_Event OnMiss;
    public D_Event OnSpeedEx;

    /// <summary>
    /// Turn angle in degrees: the body yaws by this, the front wheels by its negative, and the
    /// camera by a quarter of it (10 degrees).
    /// </summary>
    private static float trun_val = 40.0f;
    
    /// <summary>
    /// Timing tolerance, in path units, around an area's from and to for entering, judging and
    /// missing.
    /// </summary>
    public float checkOffset;

    /// <summary>
    /// Area the car is inside or was pressed for; null between areas, and only LateUpdate assigns
    /// it.
    /// </summary>
    private EffectArea effectAreaCurIn;
    /// <summary>
    /// Set even when no area is current, so that LateUpdate can replay OnTouchDown when the car
    /// enters one.
    /// </summary>
    private bool isTouchDown;
    /// <summary>
    /// Gates touch handling and the LateUpdate scan; false while waiting, stopped or stopping.
    /// </summary>
    private bool run;

    /// <summary>
    /// Countdown for the PvP stop ramp; StopPvp sets stoping and fills stopTime with StopTimeMax.
    /// </summary>
    private float stopTime;
    private bool stoping;
    private float StopTimeMax = 1f;

    void Start()
    {
        initSpeed = Speed;
        camerRotate.enabled = false;
        UIShadow.SetActive(false);
    }

    // Update is called once per frame
    protected override  void Update()
    {
        base.Update();
        
        // The lerp fraction runs from 0 to 1 as the elapsed time reaches
        // cinemachineRotateToTimeMax; the > 0 test also keeps the division from being by zero.
        if (cinemachineRotateToTimeMax > 0 && cinemachineRotateToTime <= cinemachineRotateToTimeMax)
        {
            cinemachine.m_Lens.Dutch = Mathf.Lerp(cinemachineRotateFrom, cinemachineRotateTo,
                cinemachineRotateToTime / cinemachineRotateToTimeMax);
            cinemachineRotateToTime += Time.deltaTime;
        }
    }
    public void ChangeCar(CarData _carData)
    {
        // The previous car is released before the new one is selected; every other method expects
        // carData to be set.
        if (carData != null)
        {
            carData.UnSelect();
        }
        carData = _carData;
        carData.Select(this);
    }
    
    public void StartWait()
    {
        // Does nothing unless a turn is active.
        ResetTurn(0, true);
        camerRotate.transform.localPosition = waitlook.localPosition;
        camerRotate.transform.localRotation = waitlook.localRotation;
        camerRotate.enabled = false;
        carData.body.gameObject.SetActive(true);
        effectFly.gameObject.SetActive(false);
        HideShadow();
        trail1.enabled = false;
        trail2.enabled = false;
        
        // Reattaches the stop line after a previous StopRun detached it.
        stopLine.transform.parent = transform;
        stopLine.SetActive(false);
        // Loop makes the idle lap wrap around the spline without end, where a race uses Clamp.
        Clamping = CurvyClamping.Loop;
        Position = 0;
        Play();
        
        carData.transform.localPosition=new Vector3(0, 0, 0);
        run = false;
    }
    public void StartRun(bool pvp = false)
    {
        if (pvp)
        {
            // Shifts the car and the fly effect to -0.4 on local x; CarMgrAI.StartRun places the
            // opponent at +0.4, so the two run side by side.
            carData.transform.localPosition=new Vector3(-0.4f, 0, 0);
            effectFly.transform.localPosition = new Vector3(-0.4f, 0f, 0f);
        }
        else
        {
            carData.transform.localPosition=new Vector3(0, 0, 0);
            effectFly.transform.localPosition = new Vector3(0f, 0f, 0f);
        }
        
        
        ResetTurn(0, true);
        
        
        // Turning the Animator off and on resets its state before Play is called.
        camerRotate.enabled = false;
        camerRotate.enabled = true;
        camerRotate.Play(0);
        
        carData.body.gameObject.SetActive(true);

        ShowShadow();

        stopLine.transform.parent = transform;
        stopLine.transform.localPosition = Vector3.zero;
        stopLine.SetActive(false);
        
        // Clamp stops the car at the end of the spline instead of wrapping.
        Clamping = CurvyClamping.Clamp;
        Position = 0;
        Speed = initSpeed;
        Play();
        
   
        
        // Clear drops trail points left from the last run before the trails are shown again.
        trail1.Clear();
        trail2.Clear();
        trail1.enabled = true;
        trail2.enabled = true;

        // Each run starts with no area and no held press, so an earlier press cannot carry over.
        effectAreaCurIn = null;
        isTouchDown = false;
        run = true;
    }

    public void StopRun()
    {
        // Kills running camera tweens first, so they cannot keep moving the rig after the rest
        // pose is set below.
        camerRotate.transform.DOKill(false);
        camerRotate.transform.localPosition = nomarlPos;
        camerRotate.transform.localRotation = nomarlRotate;
        effectFly.SetActive(false);
        carData.body.gameObject.SetActive(false);
        stopLine.transform.parent =null;
        stopLine.SetActive(true);
        trail1.enabled = false;
        trail2.enabled = false;
        
        // DriftStop with combo 0 also replays the first hit-line effect.
        DriftStop();
        // Pause keeps the car's Position, and ContinueRunReset does not reset it.
        Pause();
        
        effectAreaCurIn = null;
        isTouchDown = false;
        run = false;
    }

    public void ContinueRunReset()
    {
        // Restores the running visuals and flags as StartRun does, but leaves Position, Speed and
        // Clamping as they are.
        ResetTurn(0, true);
        carData.body.gameObject.SetActive(true);
        stopLine.transform.parent = transform;
        stopLine.transform.localPosition = Vector3.zero;
        stopLine.SetActive(false);
        trail1.enabled = true;
        trail2.enabled = true;
        effectAreaCurIn = null;
        isTouchDown = false;
        run = true;
    }

    /// <summary>
    /// Undoes a turn. The body eases back to straight in 0.2 s and the wheels snap straight; when
    /// rotateView is true the camera yaw eases out over 0.5 s. DriftStop(combo) then picks the
    /// hit-line effect, and nothing at all runs when no turn is active.
    /// </summary>
    public void ResetTurn(int combo = 0, bool rotateView = true)
    {
        if (!isTurning)
        {
            return;
        }
        // Stops any turn tween still rotating the body before the straightening tween starts.
        carData.body.transform.DOKill(false);
        isTurning = false;
        if (rotateView)
        {
            camerRotate.enabled = false;
            // Back to the camera's normal pitch with no yaw.
            camerRotate.transform.DOLocalRotate(new Vector3(nomarlRotate.eulerAngles.x, 0f, 0f), 0.5f).SetEase(Ease.OutQuad);   
        }
        
        carData.body.transform.DOLocalRotate(Vector3.zero, 0.2f);
        carData.wheelFL.transform.localEulerAngles = Vector3.zero;
        carData.wheelFR.transform.localEulerAngles = Vector3.zero;

        DriftStop(combo);
    }
    /// <summary>
    /// Body yaws to +40 over 0.2 s, the front wheels snap to -40, and when rotateView is true the
    /// camera yaws to +10 over 0.3 s; the call is ignored while already turning.
    /// </summary>
    public void TurnLeft(bool rotateView = true)
    {
        if (isTurning)
        {
            return;
        }
        isTurning = true;
        if (rotateView)
        {
            camerRotate.enabled = false;
            camerRotate.transform.DOLocalRotate(new Vector3(nomarlRotate.eulerAngles.x, trun_val / 4f, 0f), 0.3f).SetEase(Ease.OutQuad);   
        }

        carData.body.transform.DOLocalRotate(new Vector3(0f, trun_val, 0f), 0.2f);
        carData.wheelFL.transform.localEulerAngles = new Vector3(0f, -trun_val, 0f);
        carData.wheelFR.transform.localEulerAngles = new Vector3(0f, -trun_val, 0f);
        
        DriftStart();
        
    }
    /// <summary>
    /// Mirror of TurnLeft: body -40, wheels +40, camera -10.
    /// </summary>
    public void TurnRight(bool rotateView = true)
    {
        if (isTurning)
        {
            return;
        }
        isTurning = true;
        if (rotateView)
        {
            camerRotate.enabled = false;
            camerRotate.transform.DOLocalRotate(new Vector3(nomarlRotate.eulerAngles.x, -trun_val / 4f, 0f), 0.3f).SetEase(Ease.OutQuad);   
        }

        carData.body.transform.DOLocalRotate(new Vector3(0f, -trun_val, 0f), 0.2f);
        carData.wheelFL.transform.localEulerAngles = new Vector3(0f, trun_val, 0f);
        carData.wheelFR.transform.localEulerAngles = new Vector3(0f, trun_val, 0f);
        
        DriftStart();
    }
    /// <summary>
    /// Marks a turn and starts the drift effects with no body, wheel or camera movement.
    /// </summary>
    public void TurnMid()
    {
        if (isTurning)
        {
            return;
        }
        isTurning = true;
        DriftStart();
    }

    void DriftStart()
    {
        driftAudio.gameObject.SetActive(true);

        // The shadow stays off while drift effects show; DriftStop turns it back on.
        HideShadow();
        for (int i = 0; i < carData.effectCar.Length; i++)
        {
            carData.effectCar[i].SetActive(true);
        }

        for (int i = 0; i < effectRoad.Length; i++)
        {
            effectRoad[i].SetActive(true);
        }

        carData.effectSmoke.SetActive(true);
    }
    
    void DriftStop(int combo = 0)
    {
        driftAudio.gameObject.SetActive(false);
        
     
        ShowShadow();
        for (int i = 0; i < carData.effectCar.Length; i++)
        {
            carData.effectCar[i].SetActive(false);
        }
        for (int i = 0; i < effectRoad.Length; i++)
        {
            effectRoad[i].SetActive(false);
        }

        carData.effectSmoke.SetActive(false);

        // Clamps combo to 1..Length and uses combo-1 as the index. With 3 effects, combo 5 gives
        // index 2 and combo 0 gives index 0, so even a plain reset plays the first effect.
        if (combo > hitLineEffect.Length)
        {
            combo = hitLineEffect.Length;
        }

        combo--;
        
        if (combo < 0)
        {
            combo = 0;
        }
        // Deactivating before activating makes the effect start over even if it is still active.
        hitLineEffect[combo].gameObject.SetActive(false);
        hitLineEffect[combo].gameObject.SetActive(true);
    }

    void ShowShadow()
    {
        carData.body.shadowCastingMode = ShadowCastingMode.On;
    }

    void HideShadow()
    {
        carData.body.shadowCastingMode = ShadowCastingMode.Off;
    }

    /// <summary>
    /// Plays hit-line effect level-1; a level below 1 plays nothing, and a level above the array
    /// size uses the last effect.
    /// </summary>
    public void OnHitLine(int level)
    {
        if (level < 1)
        {
            return;
        }
        if (level > hitLineEffect.Length)
        {
            level = hitLineEffect.Length;
        }
        hitLineEffect[level-1].gameObject.SetActive(false);
        hitLineEffect[level-1].gameObject.SetActive(true);
    }
    /// <summary>
    /// Boosts Speed to 1.5 × initSpeed, pulls the camera back 3 units on local Z over 1 s, and
    /// shows the drift effects. A call while already boosting returns at once, so it neither
    /// restarts nor extends the timer. With t &gt; 0, EndSpeed ends the boost after t seconds;
    /// otherwise the boost lasts until OnLand calls ResetSpeed.
    /// </summary>
    public void OnSpeed(float t = 0f)
    {
        if (isSpeeding)
        {
            return;
        }
        isSpeeding = true;
        Speed = initSpeed*1.5f;
        camerRotate.transform.DOLocalMoveZ(nomarlPos.z-3f, 1f).SetEase(Ease.OutQuad);
        for (int i = 0; i < carData.effectCar.Length; i++)
        {
            carData.effectCar[i].SetActive(true);
        }
        for (int i = 0; i < effectRoad.Length; i++)
        {
            effectRoad[i].SetActive(true);
        }
        
        carData.effectSmoke.SetActive(true);
        // Drops any pending timed end before a new one is scheduled.
        CancelInvoke("EndSpeed");
        if (t > 0)
        {
            Invoke("EndSpeed", t);
        }
    }

    /// <summary>
    /// Ends a timed boost; Invoke can only call a method that takes no parameters.
    /// </summary>
    private void EndSpeed()
    {
        ResetSpeed();
    }

    public void SetInitSpeed(float sp = -1f)
    {
        // A value of sp at or below 0 keeps the stored base and only reapplies it to Speed.
        if (sp > 0)
        {
            initSpeed = sp;
        }
        Speed = initSpeed;
    }

    /// <summary>
    /// Called by EndSpeed and OnLand with no arguments, so sp keeps its default and initSpeed stays
    /// unchanged on those paths.
    /// </summary>
    private void ResetSpeed(float sp = -1f)
    {
        // When no boost is active, the camera and effects are left alone.
        if (!isSpeeding)
        {
            return;
        }
        if (sp > 0)
        {
            initSpeed = sp;
        }
        isSpeeding = false;
        Speed = initSpeed;
        camerRotate.transform.DOLocalMoveZ(nomarlPos.z, 1f).SetEase(Ease.OutQuad);
        for (int i = 0; i < carData.effectCar.Length; i++)
        {
            carData.effectCar[i].SetActive(false);
        }
        for (int i = 0; i < effectRoad.Length; i++)
        {
            effectRoad[i].SetActive(false);
        }
        carData.effectSmoke.SetActive(false);
    }
    /// <summary>
    /// Going airborne: the camera returns to its normal distance and the fly effect turns on, while
    /// the drift audio, drift effects and trails turn off. Speed and isSpeeding stay as they are
    /// until OnLand.
    /// </summary>
    public void OnFly()
    {
        camerRotate.transform.DOLocalMoveZ(nomarlPos.z, 1f).SetEase(Ease.OutQuad);
        effectFly.SetActive(true);
        driftAudio.gameObject.SetActive(false);

        for (int i = 0; i < carData.effectCar.Length; i++)
        {
            carData.effectCar[i].SetActive(false);
        }
        for (int i = 0; i < effectRoad.Length; i++)
        {
            effectRoad[i].SetActive(false);
        }

        trail1.enabled = false;
        trail2.enabled = false;
    }

    public void OnLand()
    {
        ResetSpeed();
        // Sets the base speed even when no boost was active, because ResetSpeed returns early in
        // that case.
        Speed = initSpeed;
        effectFly.SetActive(false);
        trail1.enabled = true;
        trail2.enabled = true;
        // The int overload of Random.Range excludes 100, so values 0..49 choose left: an even
        // split.
        if (Random.Range(0, 100) < 50)
        {
            // Passing false turns only the car, not the camera.
            TurnLeft(false);
        }
        else
        {
            TurnRight(false);
        }
        
        // ResetLand straightens the car 0.2 s later, the same length as the body turn tween.
        Invoke("ResetLand", 0.2f);
    }

    void ResetLand()
    {
        ResetTurn(0, false);
    }

    /// <summary>
    /// Rotates the car model by angle degrees about its own up axis; calls add up until
    /// ResetLookCar.
    /// </summary>
    public void RotateLookCar(float angle)
    {
        carData.transform.Rotate(Vector3.up, angle);
    }
    
    public void ResetLookCar()
    {
        carData.transform.localEulerAngles = Vector3.zero;
    }

    public CarData GetCar()
    {
        return carData;
    }

    /// <summary>
    /// Should be called before any turn, boost or StopRun, because those tween the camera back to
    /// these values.
    /// </summary>
    public void SetCameraNomarlInfo(Vector3 pos, Quaternion rotate)
    {
        nomarlPos = pos;
        nomarlRotate = rotate;
    }

    /// <summary>
    /// Handles a press. With no current area the press counts as too soon but stays held, so
    /// LateUpdate calls this again when the car enters an area. A line area is consumed on the
    /// press itself. Any other area starts a drift, and a press within checkOffset of its start
    /// also enters the combo once.
    /// </summary>
    public void OnTouchDown()
    {
        if (!run)
        {
            return;
        }
        if (effectAreaCurIn == null)
        {
            //太早
            if (OnToSoon != null)
            {
                OnToSoon();
            }
            isTouchDown = true;
        }
        else
        {
            if (effectAreaCurIn.isLine)
            {
                // Removal, recaching and refresh make the line leave the track at once.
                driftAreaMgr.show.Remove(effectAreaCurIn);
                driftAreaMgr.BackToCahce(effectAreaCurIn);
                driftAreaMgr.curvyGenerator.Refresh(false);
                if (OnDriftLine != null)
                {
                    OnDriftLine(effectAreaCurIn.idx);
                }

                if (effectAreaCurIn.isLast)
                {
                    if (OnSpeedEx != null)
                    {
                        OnSpeedEx();
                    }
                }
                // A line needs no hold, so the press ends here.
                effectAreaCurIn = null;
                isTouchDown = false;
            }
            else
            {
                if (!effectAreaCurIn.acted)
                {
                    // Example with from 100 and checkOffset 2: AbsolutePosition 101.5 enters the
                    // combo, while 97 does not.
                    if (Mathf.Abs(AbsolutePosition - effectAreaCurIn.from) < checkOffset)
                    {
                        if (effectAreaCurIn.waitEnterCombo)
                        {
                            effectAreaCurIn.waitEnterCombo = false;
                            if (OnEnterCombo != null)
                            {
                                OnEnterCombo();
                            }
                        }
                    }
                }
             
                if (OnDriftBegin != null)
                {
                    OnDriftBegin(effectAreaCurIn.dir);
                }
                isTouchDown = true;
            }
        }
    }

    /// <summary>
    /// A release within checkOffset of the area's end raises OnOutCombo, or OnDriftEnd if the combo
    /// was already lost. A release anywhere else loses the combo. A press made with no area current
    /// is simply cleared.
    /// </summary>
    public void OnTouchUp()
    {
        if (!isTouchDown)
        {
            return;
        }
        if (!run)
        {
            return;
        }
        if (effectAreaCurIn == null)
        {
            isTouchDown = false;
            return;
        }
        
        isTouchDown = false;
        // Example with to 200 and checkOffset 2: a release at 199 or 201.9 is on time, while one
        // at 195 is not.
        if (Mathf.Abs(AbsolutePosition - effectAreaCurIn.to) < checkOffset)
        {
            if (effectAreaCurIn.comboLost)
            {
                OnDriftEnd();
            }
            else
            {
                if (OnOutCombo != null)
                {
                    OnOutCombo();
                }
            }
        }
        else
        {
            //太晚
            effectAreaCurIn.comboLost = true;
            if (!effectAreaCurIn.isLine)
            {
                OnDriftEnd();
            }
        }
    }
    
    /// <summary>
    /// Starts the stop ramp handled at the top of LateUpdate; run is cleared at once, so touches
    /// are ignored while the car slows.
    /// </summary>
    public void StopPvp()
    {
        ResetTurn(0, true);
        
        run = false;
        stoping = true;
        stopTime = StopTimeMax;
    }

    private void LateUpdate()
    {
        // The stop ramp takes priority over normal play. Over StopTimeMax (1 s) the speed falls
        // from initSpeed to 0, and then the car stops.
        if (stoping)
        {
            stopTime -= Time.deltaTime;
            if (stopTime >= 0)
            {
                Speed = Mathf.Lerp(0, initSpeed, stopTime/StopTimeMax);
            }
            else
            {
                // Runs once per StopPvp, because stoping is cleared here; the controller and the
                // car stop before gameMgr is told.
                ResetTurn(0, true);
                stoping = false;
                Stop();
                carData.Stop();
                effectAreaCurIn = null;
                isTouchDown = false;
                run = false;
                gameMgr.OnPvpFinish();
            }

            return;
        }
        if (!run)
        {
            return;
        }

        // Areas are scanned only while none is current. The first stop area whose start is reached
        // ends the run, and otherwise the first unused area within checkOffset of its span becomes
        // current.
        float pos = AbsolutePosition;
        if (effectAreaCurIn == null)
        {
            foreach (var tmp in driftAreaMgr.show)
            {
                if (tmp.isStop)
                {
                    if (pos >= tmp.from)
                    {
                        //碰撞就让别人停止
            
                        StopPvp();
                        return;
                    }
                }
                
                if (!tmp.isUsed)
                {
                    if (pos >= tmp.from-checkOffset && pos <= tmp.to+checkOffset)
                    {
                        effectAreaCurIn = tmp;
                        // Marked used so the area is never picked again, even after it ends.
                        effectAreaCurIn.isUsed = true;
                   
                        
                        // A press made before entry is replayed now and becomes a drift on this
                        // area.
                        if (isTouchDown)
                        {
                            OnTouchDown();
                            return;
                        }
                    
                        break;
                    }
                }
                
            }
        }

        if (effectAreaCurIn == null)
        {
            return;
        }

        // Once the car is more than checkOffset past the end, an area it never drifted on is a
        // miss. An area it drifted on and still holds is too late. An area it drifted on and
        // released is taken off the track.
        if (pos > effectAreaCurIn.to + checkOffset)
        {
            if (!effectAreaCurIn.acted)
            {
                //没有漂移- miss
                if (OnMiss != null)
                {
                    OnMiss();
                }
            }
            else
            {
                if (isTouchDown)
                {
                    isTouchDown = false;
                    //太晚
                    if (OnToLate != null)
                    {
                        OnToLate();
                    }
                }
                else
                {
                    //连漂结束
                    driftAreaMgr.show.Remove(effectAreaCurIn);
                    driftAreaMgr.BackToCahce(effectAreaCurIn);
                    driftAreaMgr.curvyGenerator.Refresh(false);
                }
                
            }
            effectAreaCurIn = null;
            
            return;
        }
        
        if (isTouchDown)
        {
            if (!effectAreaCurIn.isLine)
            {
                // Holding inside a non-line area counts as drifting.
                effectAreaCurIn.acted = true;
                if (pos > effectAreaCurIn.from&& pos < effectAreaCurIn.to)
                {
                    // The car's fraction of the path length, e.g. pos 150 on a spline 600 long
                    // gives 0.25, moves the start of the area's extrusion along with the car.
                    effectAreaCurIn.buildShapeExtrusion.From = pos / driftAreaMgr.inputSplinePath.Spline.Length;
                    driftAreaMgr.curvyGenerator.Refresh(false);
                }

                if (OnDrift != null)
                {
                    OnDrift();
                }
                
            }
        }
        else
        {
            // Without a press, a non-line area still waiting for combo entry loses the combo once
            // the car is more than checkOffset past its start; clearing the flag keeps this from
            // firing again.
            if (effectAreaCurIn.waitEnterCombo && pos > effectAreaCurIn.from + checkOffset && !effectAreaCurIn.isLine)
            {
                effectAreaCurIn.waitEnterCombo = false;
                effectAreaCurIn.comboLost = true;
                if (OnComboLost != null)
                {
                    OnComboLost();
                }
            }
        }
    }
}
