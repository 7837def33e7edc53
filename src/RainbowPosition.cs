/*
 * On tall screens, replaces the object's local scale and shifts its local position once at
 * startup.
 */
using UnityEngine;

public class RainbowPosition : MonoBehaviour
{
    [SerializeField]
    private Vector3 tallScale;
    [SerializeField]
    private Vector3 tallOffset;

    private void Awake()
    {
        if (ScreenUtils.IsTall)
        {
            transform.localScale = tallScale;
            transform.localPosition += tallOffset;
        }
    }
}
