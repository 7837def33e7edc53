/*
 * Extends BasicButton so that a hard press becomes a separate gesture. While a tracked pointer is
 * down, each frame compares that touch's pressure to a threshold. Once the threshold is exceeded,
 * the normal press is cancelled and OnTouch3D is sent to ITouch3DHandler listeners up the
 * hierarchy.
 */
using UnityEngine;


public class Touch3DButton : BasicButton
{
    public interface ITouch3DHandler
    {
        bool OnTouch3D(Touch3DButton source);
    }


    [SerializeField]    
    protected bool enable3DTouch = true;
    
    [SerializeField]
    protected float touch3DPressureThreshold = 3f;
    
    [SerializeField]
    protected bool enableHapticFeedBack = true;


    #region BasicButton overrides

    protected override void Awake()
    {
        // On devices without pressure input the gesture never fires.
        if (!Input.touchPressureSupported)
        {
            enable3DTouch = false;
        }
    }


    void Update()
    {
        UpdateTouch3D();
    }

    #endregion


    void UpdateTouch3D()
    {
        if (!enable3DTouch || !pointerId.HasValue || Input.touchCount < 1)
        {
            return;
        }
        
        if (Touch3DTriggered())
        {
            // Clearing pointerId first makes UpdateTouch3D return early on later frames, so one
            // press fires the gesture once.
            pointerId = null;
            OnReleased(isCancel:true);
            OnTouch3D(isCancel:false);
        }
    }    


    bool Touch3DTriggered()
    {
        return Pressure(pointerId) > touch3DPressureThreshold;
    }

    
    public static float Pressure(int? pointerId)
    {
        if (pointerId.HasValue)
        {
            for (int i = 0; i < Input.touches.Length; i++)
            {
                Touch touch = Input.touches[i];
                if (touch.fingerId == pointerId && pointerId != null)
                {
                    return touch.pressure;
                }
            }
        }

        // A missing pointer or touch reads as pressure 1, which is below the default threshold of
        // 3.
        return 1f;
    }

    
    protected virtual void OnTouch3D(bool isCancel)
    {
        if (!isCancel)
        {
            Hierarchy.HandleEvent<ITouch3DHandler>(
                this,
                delegate(ITouch3DHandler x)
                {
                    return x.OnTouch3D(this);
                });
        }
    }
}
