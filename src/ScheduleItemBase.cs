using UnityEngine;

public class ScheduleItemBase
{
    /// <summary>
    /// Every instance registers itself on construction. Schedule holds it weakly, so once nothing
    /// else references it the finalizer unregisters it.
    /// </summary>
    public ScheduleItemBase()
    {
        Schedule.Register(this);
    }

    ~ScheduleItemBase()
    {
        Schedule.UnRegister(this);
    }

    public virtual void Update(float dt)
    {

    }

}
