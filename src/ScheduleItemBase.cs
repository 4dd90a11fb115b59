using UnityEngine;

public class ScheduleItemBase
{
    /// <summary>
    /// Every instance registers itself on construction, so the static list keeps it referenced.
    /// That reference keeps the finalizer from ever running, so UnRegister is never reached this
    /// way.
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
