/*
 * Extension that immediately emits a particle system's configured burst, with a random particle
 * count.
 */
using UnityEngine;

public static class ParticleSystemUtils {
    // avoid GC by sharing one burst array
    private static ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[1];
    public static void Emit(this ParticleSystem system) {
        // GetBursts copies no more than the array holds, so only the first burst is used.
        for (int i = 0, N = system.emission.GetBursts(bursts); i < N; ++i) {
            var burst = bursts[i];
            system.Emit(Random.Range(burst.minCount, burst.maxCount));
        }
    }
}
public class Promise {
    public class Invokable : Promise {
    }
}
