/*
 * Picks one array element at random, with chances proportional to a per-element weight. The int
 * and float overloads share the same two-pass scheme: first gather the candidates with positive
 * weights and their total, then draw a number from zero up to that total and walk the cumulative
 * sums until the number falls inside a candidate's share.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class RandomUtils {
    public static Ty PickRandomWeighted<Ty>(Ty[] candidates, Func<Ty, int> weightSelector) {
        int sum = 0;
        var nontrivial = new List<KeyValuePair<Ty, int>>();
        for (int i = 0; i < candidates.Length; ++i) {
            var candidate = candidates[i];
            int weight = weightSelector(candidate);
            // A zero or negative weight excludes the candidate entirely.
            if (weight <= 0) { continue; }
            sum += weight;
            nontrivial.Add(new KeyValuePair<Ty, int>(candidate, weight));
        }
        // With no positive weights, including an empty array, the result is default(Ty).
        if (nontrivial.Count == 0) { return default(Ty); }
        int number = UnityEngine.Random.Range(0, sum);
        int cumulative = 0;
        for (int i = 0; i < nontrivial.Count; ++i) {
            var kv = nontrivial[i];
            var candidate = kv.Key;
            int weight = kv.Value;
            cumulative += weight;
            // Example: weights 1 and 3 give a sum of 4; a draw of 0 picks the first candidate, and
            // draws 1 to 3 pick the second.
            if (number < cumulative) { return candidate; }
        }
        return nontrivial[nontrivial.Count - 1].Key;
    }

    public static Ty PickRandomWeighted<Ty>(Ty[] candidates, Func<Ty, float> weightSelector) {
        float sum = 0;
        var nontrivial = new List<KeyValuePair<Ty, float>>();
        for (int i = 0; i < candidates.Length; ++i) {
            var candidate = candidates[i];
            float weight = weightSelector(candidate);
            if (weight <= 0) { continue; }
            sum += weight;
            nontrivial.Add(new KeyValuePair<Ty, float>(candidate, weight));
        }
        if (nontrivial.Count == 0) { return default(Ty); }
        float number = UnityEngine.Random.Range(0, sum);
        float cumulative = 0;
        for (int i = 0; i < nontrivial.Count; ++i) {
            var kv = nontrivial[i];
            var candidate = kv.Key;
            float weight = kv.Value;
            cumulative += weight;
            if (number < cumulative) { return candidate; }
        }
        // The float Range can return sum itself, which passes every cumulative check and reaches
        // this fallback to the last candidate.
        return nontrivial[nontrivial.Count - 1].Key;
    }
}
