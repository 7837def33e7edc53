/*
 * A serializable base for per-level assist settings, carrying a cooldown duration.
 */
using System;

[Serializable]
public class BasicAssistLevel
{
    public float CooldownDuration;
}
