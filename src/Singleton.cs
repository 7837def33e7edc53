/*
 * Exposes through Shared the instance that last called Register, null until then.
 */
using UnityEngine;

public class Singleton<Ty> : MonoBehaviour where Ty : Singleton<Ty> {
    private static Ty shared;
    public static Ty Shared { get { return shared; } }
    protected void Register() { shared = (Ty)this;}
}
