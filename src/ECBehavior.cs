/*
 * Base for behaviours advanced one frame at a time through Tick; it carries the owning
 * ECObjectComponent, the finish callback, a validity flag and the BehaviorType tag that
 * ECBehaviorCache uses as its pool index.
 */
using UnityEngine;

public abstract class ECBehavior
{
    protected BehaviorType m_Type = BehaviorType.Invalid;
    protected ECObjectComponent m_ECObj;
    protected OnBehaviorFinsh m_onFinish;
    protected bool m_valid = true;
    public abstract bool Tick( float dt );

	protected ECBehavior(){}
	
	public virtual ECObjectComponent ECObj
	{
		get { return m_ECObj; }
		set { m_ECObj = value; }
	}
	
	public BehaviorType Type { get { return m_Type; } }
    public OnBehaviorFinsh OnFinish { get { return m_onFinish; } }

    public bool IsValid 
    {
        get { return m_valid; }
        set { m_valid = value; }
    }

	public virtual void OnRemoved( bool replace )
	{
	}
}
