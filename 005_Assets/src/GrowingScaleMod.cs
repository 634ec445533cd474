/*
 * Spawns the Sphere asset on load, shrinks it to zero scale, then grows it each frame back to its
 * original x scale.
 */
using UnityEngine;
using UMod;

public class GrowingScaleMod : ModScript{
    private float targetScale = 1f;

    public float GrowthRate = 1.3f;

    Transform sphereTransform;

    public override void OnModLoaded(){
        sphereTransform = ModAssets.Instantiate<GameObject>("Sphere").transform;
        targetScale = sphereTransform.localScale.x;
        sphereTransform.localScale = Vector3.zero;
    }

    public override void OnModUpdate(){
        // The check runs before adding, so the final scale can overshoot the target by up to one
        // frame's step.
        if (sphereTransform.localScale.x <= targetScale) sphereTransform.localScale += Vector3.one * GrowthRate * Time.deltaTime;
    }
}
