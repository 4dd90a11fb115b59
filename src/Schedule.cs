using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 队列管理器
/// </summary>
public class Schedule : MonoBehaviour
{
    static List<ScheduleItemBase> list = new List<ScheduleItemBase>();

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
        foreach (var item in list.ToArray())
        {
            item.Update(Time.deltaTime);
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

        list.Add(item);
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

        list.Remove(item);
    }

}
