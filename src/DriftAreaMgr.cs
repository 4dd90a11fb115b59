/*
 * Shows effect regions along a Curvy spline path as extruded meshes, reading their layout from the
 * PathEffectArea component on the path's spline. Each EffectArea owns one extrusion, volume mesh
 * and mesh module chain in the generator, and areas move between the cache pool and the show list
 * instead of being destroyed. init fills the pool; ResetAreas then clears shown areas and starts a
 * timer that reveals one configured region every 0.1 seconds, firing onRefrushArea after each. In
 * PvP stop mode, a stopLine region places stopLineObj and ends the reveal.
 */
using FluffyUnderware.Curvy.Generator.Modules;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy;
using System;
using System.Collections.Generic;
using UnityEngine;

public class EffectArea
{
	public bool acted;
	public int idx;
	public bool isLine;
	public bool isStop;
	public BuildShapeExtrusion buildShapeExtrusion;
	public BuildVolumeMesh buildVolumeMesh;
	public CreateMesh createMesh;
	public float from;
	public float to;
    public float dir;
	public bool waitEnterCombo;
	public bool comboLost;
	public bool isLast;
    public bool isUsed;
    public EffectArea()
	{
		acted = false;
		this.idx = 0;
		this.buildShapeExtrusion = null;
		this.buildVolumeMesh = null;
		this.createMesh = null;
	}

	/// <summary>
	/// Zeroing From and To leaves the extrusion empty, so the area shows nothing after the next
	/// generator refresh.
	/// </summary>
	public void Clear()
	{
		this.acted = false;
		this.buildShapeExtrusion.Length = 0f;
		this.buildShapeExtrusion.From = 0f;
		this.buildShapeExtrusion.To = 0f;
	}
}

public class DriftAreaMgr : MonoBehaviour
{
	public Material material;
	public CurvyGenerator curvyGenerator;
	public InputSplineShape inputSplineShape;
	public InputSplinePath inputSplinePath;
	public RefrushAreaEvent onRefrushArea;
	public GameObject stopLineObj;
	
	public List<EffectArea> show = new List<EffectArea>();
	public List<EffectArea> cache = new List<EffectArea>();
    private int lineIdx = 0;
    private bool StopLine = false;
    private int showCount = 0;
    /// <summary>
    /// A reveal is skipped while show.Count exceeds this, so this check lets up to MaxShowCnt + 1
    /// areas be shown.
    /// </summary>
    public int MaxShowCnt = 0;

	public void init()
	{
		// Ten areas are built up front; ShowArea adds more when the pool runs dry.
		for (int i = 0; i < 10; i++) {
			AddArea();
		}
	}
	public void ResetAreas(bool pvpStop = false)
	{
		// Cancelling first keeps a second reset from leaving two timers running.
		CancelInvoke("InvokeShowArea");
		Clear();
		// Set after Clear, because Clear resets StopLine to false.
		StopLine = pvpStop;
		InvokeRepeating("InvokeShowArea", 0.1f, 0.1f);
	}
	
	private void InvokeShowArea()
    {
		var pathEffectArea = inputSplinePath.Spline.GetComponent<PathEffectArea>();
		// Stops the timer once every configured region has been handled, or if the spline has no
		// PathEffectArea.
		if (pathEffectArea == null || showCount >= pathEffectArea.cfgs.Count)
		{
			this.CancelInvoke("InvokeShowArea");
			return;
		}
		
		// The tick returns before showCount advances, so the same region is tried again on the
		// next tick.
		if (show.Count > MaxShowCnt)
        {
            return;
        }

		var islast = showCount == pathEffectArea.cfgs.Count - 1;
        var effect = pathEffectArea.cfgs[showCount];
		if (effect.type == PathEffectRegion.RegionType.area)
		{
			ShowArea(effect.From, effect.To, false, islast);
			curvyGenerator.Refresh(false);
		}else if (effect.type == PathEffectRegion.RegionType.line)
		{
			// A line is a band of fixed width centred at At, a 0 to 1 fraction of the path; with
			// At 0.5 on a path 200 long and a lineWidth of 2, that is 99 to 101, passed on as
			// 0.495 to 0.505.
			lineIdx += 1;
			var pathLength = inputSplinePath.Spline.Length;
			var center = effect.At * pathLength;

			var from = center - PathEffectRegion.lineWidth * 0.5f;
			var to = center + PathEffectRegion.lineWidth * 0.5f;

			// Lines are numbered from 1 in reveal order; Clear resets the count.
			ShowArea(from / pathLength, to / pathLength, true, islast).idx = lineIdx;
			curvyGenerator.Refresh(false);
		}else if ((effect.type == PathEffectRegion.RegionType.stopLine) && StopLine)
		{
			var pathLength = inputSplinePath.Spline.Length;
			var center = effect.At * pathLength;

			var from = center - PathEffectRegion.lineWidth * 0.5f;
			var to = center + PathEffectRegion.lineWidth * 0.5f;

			// Takes distances, not fractions as ShowArea does.
			ShowStopLine(from, to);
			// No later region is revealed after the stop line.
			this.CancelInvoke("InvokeShowArea");
		}
		showCount += 1;
		if (onRefrushArea != null)
			onRefrushArea();
	}
	public void Clear()
	{
		lineIdx = 0;
		// Returns every shown area to the pool.
		for (int i = 0; i < this.show.Count; i++)
		{
			this.BackToCahce(this.show[i]);
		}
		this.show.Clear();
		curvyGenerator.Refresh(false);
		StopLine = false;
		stopLineObj.SetActive(false);
		showCount = 0;
	}

	/// <summary>
	/// Takes from and to as 0 to 1 fractions of the path and also stores them as distances, so 0.25
	/// to 0.5 on a path 200 long gives 50 to 100.
	/// </summary>
	private EffectArea ShowArea(float from , float to, bool isLine, bool isLast)
	{
		if (cache.Count == 0) {
			AddArea();
		}
		// Takes from the front of the pool; BackToCahce also inserts at the front, so the most
		// recently returned area is reused first.
		var area = cache[0];
		cache.RemoveAt(0);
		show.Add(area);
		area.buildShapeExtrusion.From = from;
		area.buildShapeExtrusion.To = to;
		area.from = from * inputSplinePath.Spline.Length;
		area.to = to * inputSplinePath.Spline.Length;
		area.acted = false;
		area.isLine = isLine;

        Vector3 org = inputSplinePath.Spline.InterpolateByDistance(area.from);
        Vector3 dst = inputSplinePath.Spline.InterpolateByDistance(area.to);
        var minTo = inputSplinePath.Spline.InterpolateByDistance(Mathf.Lerp(area.from, area.to, 0.2f));
        // The y of this cross product tells which way the path bends over the area: the sign of
        // dir differs between left and right turns and is near zero on a straight stretch.
        var cross = Vector3.Cross(minTo - org, dst - org).y;


        area.dir = cross;
		area.waitEnterCombo = true;
		area.comboLost = false;
		area.isLast = isLast;
        area.isUsed = false;
        // Only the last region, and only in stop mode, is marked as a stop area.
        area.isStop = isLast && StopLine;
		return area;
	}

	private EffectArea ShowStopLine(float from, float to)
	{
		if (cache.Count == 0)
		{
			AddArea();
		}
		var area = cache[0];
		cache.RemoveAt(0);
		show.Add(area);
		// Its extrusion stays empty; stopLineObj marks the line instead.
		area.buildShapeExtrusion.From = 0;
		area.buildShapeExtrusion.To = 0;
		area.from = from;
		area.to = to;
		area.isStop = true;

		stopLineObj.transform.position = inputSplinePath.Spline.InterpolateByDistance(area.from);
		// DistanceToTF turns the distance into the spline's TF parameter, which GetOrientationFast
		// takes.
		stopLineObj.transform.rotation = inputSplinePath.Spline.GetOrientationFast(inputSplinePath.Spline.DistanceToTF(area.from));
		stopLineObj.SetActive(true);
		return area;
	}

	private EffectArea AddArea()
	{
		// Chains path and shape into an extrusion, then a volume mesh, then a mesh, so each new
		// area adds three modules to the generator.
		var buildShapeExtrusion = curvyGenerator.AddModule<BuildShapeExtrusion>();
		buildShapeExtrusion.InPath.LinkTo(inputSplinePath.Path);
		buildShapeExtrusion.InCross.LinkTo(inputSplineShape.OutShape);
		var buildVolumeMesh = curvyGenerator.AddModule<BuildVolumeMesh>();
		buildVolumeMesh.InVolume.LinkTo(buildShapeExtrusion.OutVolume);
		var createMesh = curvyGenerator.AddModule<CreateMesh>();
		createMesh.InVMeshArray.LinkTo(buildVolumeMesh.OutVMesh);
		buildVolumeMesh.SetMaterial(0, material);
		buildShapeExtrusion.Resolution = 100;
		buildShapeExtrusion.Optimize = true;
		buildShapeExtrusion.AngleThreshold = 1f;
		buildShapeExtrusion.CrossOptimize = false;
		buildShapeExtrusion.CrossHardEdges = true;
		buildShapeExtrusion.CrossIncludeControlPoints = true;
		buildShapeExtrusion.From = 0;
		buildShapeExtrusion.To = 0;
		createMesh.CastShadows = UnityEngine.Rendering.ShadowCastingMode.Off;
		createMesh.ReceiveShadows = false;
		createMesh.Collider = CGColliderEnum.None;
		// Lifts the mesh slightly above the path surface.
		createMesh.transform.localPosition = new Vector3(0, 0.052f, 0);

		var ea = new EffectArea();

		ea.buildVolumeMesh = buildVolumeMesh;
		ea.buildShapeExtrusion = buildShapeExtrusion;
		ea.createMesh = createMesh;
		cache.Add(ea);
		return ea;
	}

	public void BackToCahce(EffectArea effect)
	{
		effect.Clear();
		//这里缓冲池做个逆序，因为生成时是基本从小的开始生成找大的步长比较大的速度比较快
		cache.Insert(0, effect);
	}

	public delegate void RefrushAreaEvent();
}
