/*
 * Empty marker component with no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.Tilemaps;


public class AssistHandle: MonoBehaviour
{
    public AssistHandle()
    {
    }
}
