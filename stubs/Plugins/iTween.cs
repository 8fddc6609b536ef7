// Stand-in for iTween (a tweening plug-in): Hash builds the argument table from name/value pairs; PunchScale
// adds an iTween component to the target that shakes its local scale by the "x"/"y"/"z" (or "amount") punch for
// "time" seconds of game time (default 1) and then puts the scale back. The last call is kept (internal lastPunch).
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { easeInExpo }

    internal static (GameObject target, Hashtable args) lastPunch;
    private Vector3 baseScale, punch;
    private float duration, elapsed;
    private bool done;

    internal static void ResetForTests() => lastPunch = default;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(StringComparer.OrdinalIgnoreCase);
        if (args.Length % 2 != 0) Debug.LogError("iTween Error: Hash requires an even number of arguments!");
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void PunchScale(GameObject target, Hashtable args)
    {
        lastPunch = (target, args);
        foreach (iTween running in target.components.OfType<iTween>().ToArray()) running.Finish();
        iTween tween = target.AddComponent<iTween>();
        tween.baseScale = target.transform.localScale;
        tween.punch = args["amount"] is Vector3 amount ? amount : new Vector3(Number(args, "x", 0), Number(args, "y", 0), Number(args, "z", 0));
        tween.duration = Number(args, "time", 1f);
    }

    private static float Number(Hashtable args, string key, float fallback) => args[key] == null ? fallback : Convert.ToSingle(args[key]);

    private void Update()
    {
        if (done) return;
        elapsed += Time.deltaTime;
        if (elapsed >= duration) { Finish(); return; }
        float t = elapsed / duration;
        // A damped shake: out along the punch and back, fading to nothing at the end.
        transform.localScale = baseScale + punch * ((float)Math.Sin(t * Math.PI * 2) * (1 - t));
    }

    private void Finish()
    {
        if (done) return;
        done = true;
        transform.localScale = baseScale;
        Destroy(this);
    }
}
