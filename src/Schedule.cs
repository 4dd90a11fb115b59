using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 队列管理器
/// </summary>
public class Schedule : MonoBehaviour
{
    // Weak references, so an item that nothing else holds is collected and its finalizer
    // unregisters it; the finalizer runs on another thread, hence the lock.
    static List<WeakReference<ScheduleItemBase>> list = new List<WeakReference<ScheduleItemBase>>();

    /// <summary>
    /// 初始化
    /// </summary>
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Iterates a copy, so an item may Register or UnRegister during its Update.
        WeakReference<ScheduleItemBase>[] items;
        lock (list)
        {
            items = list.ToArray();
        }
        foreach (var weak in items)
        {
            ScheduleItemBase item;
            if (weak.TryGetTarget(out item))
            {
                item.Update(Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// 添加物体到队列
    /// </summary>
    /// <param name="item"></param>
    public static void Register(ScheduleItemBase item)
    {
        if (item == null)
        {
            return;
        }

        lock (list)
        {
            list.Add(new WeakReference<ScheduleItemBase>(item));
        }
    }

    /// <summary>
    /// 从队列中移除物体
    /// </summary>
    /// <param name="item"></param>
    public static void UnRegister(ScheduleItemBase item)
    {
        if (item == null)
        {
            return;
        }

        // Entries already cleared by the collector go too: a finalizing item's own entry is one.
        lock (list)
        {
            list.RemoveAll(weak =>
            {
                ScheduleItemBase target;
                return !weak.TryGetTarget(out target) || target == item;
            });
        }
    }

}
