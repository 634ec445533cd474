using System;
using System.Collections.Generic;
using UMod;
using UMod.Shared.Linker;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public enum Quality : byte { Low, Medium, High }

[Serializable]
public class Loadout
{
    public int slots;
    public List<string> items;
    [NonSerialized] public int cached;
}

public class LinkedScript : MonoBehaviour
{
    public bool flag;
    public int count;
    public float ratio;
    public Quality quality;
    public string title;
    public Vector2Int cell;
    public Vector3Int voxel;
    public LayerMask mask;
    public Gradient gradient;
    public AnimationCurve curve;
    public UnityEvent onUse;
    public int[] scores;
    public Loadout loadout;
    public int zero = 0;
    [SerializeField] private long hidden;
    private int notSerialized;

    public long Hidden { get => hidden; set => hidden = value; }
    public int NotSerialized { get => notSerialized; set => notSerialized = value; }
}

public class Receiver : MonoBehaviour
{
    public int hits;

    public void Hit() => hits++;
}

public class LinkerTests
{
    [Fact]
    public void TheLinkerLinksABehavioursFieldsThroughTheTypeHandlersAndRestoresThem()
    {
        PlayerLoop.Initialize();
        var host = ModHost.Load(ModFolder.Write("LinkMod", null, null), "LinkMod");
        var receiver = new GameObject("receiver").AddComponent<Receiver>();
        var go = new GameObject("linked");
        var script = go.AddComponent<LinkedScript>();
        var gradient = new Gradient();
        var curve = new AnimationCurve();
        script.flag = true;
        script.count = -42;
        script.ratio = 0.25f;
        script.quality = Quality.High;
        script.title = "door";
        script.cell = new Vector2Int(3, -4);
        script.voxel = new Vector3Int(1, 2, 3);
        script.mask = 1 << 4;
        script.gradient = gradient;
        script.curve = curve;
        script.onUse = new UnityEvent();
        script.onUse.AddPersistentListener(receiver, "Hit");
        script.scores = new[] { 5, 0, 7 };
        // cached is [NonSerialized], so the restored loadout must hold 0 despite the 3 set here.
        script.loadout = new Loadout { slots = 2, items = new List<string> { "key", "lamp" }, cached = 3 };
        script.Hidden = 1L << 40;
        // hidden is linked through [SerializeField] and keeps 1 << 40, beyond int range.
        // notSerialized has neither, so it comes back 0.
        script.NotSerialized = 9;

        // What UMod's build does: the mod script is kept as a link and taken off the object.
        var link = LinkBehaviour.CreateLink(script, true);
        // The link must take the values before the script is destroyed.
        link.Serialize(script);
        UnityEngine.Object.DestroyImmediate(script);

        // Relink puts a new LinkedScript in the link's place, and one frame is run before
        // checking.
        host.Relink(go);
        PlayerLoop.RunFrame();

        var restored = go.GetComponent<LinkedScript>();
        Assert.NotNull(restored);
        Assert.NotSame(script, restored);
        Assert.True(restored.flag);
        Assert.Equal(-42, restored.count);
        Assert.Equal(0.25f, restored.ratio);
        Assert.Equal(Quality.High, restored.quality);
        Assert.Equal("door", restored.title);
        Assert.Equal(new Vector2Int(3, -4), restored.cell);
        Assert.Equal(new Vector3Int(1, 2, 3), restored.voxel);
        // 1 << 4 is 16.
        Assert.Equal(16, restored.mask.value);
        // Gradient and curve come back as the same objects, not copies.
        Assert.Same(gradient, restored.gradient);
        Assert.Same(curve, restored.curve);
        Assert.Equal(new[] { 5, 0, 7 }, restored.scores);
        Assert.Equal(2, restored.loadout.slots);
        Assert.Equal(new[] { "key", "lamp" }, restored.loadout.items);
        Assert.Equal(0, restored.loadout.cached);
        Assert.Equal(0, restored.zero);
        Assert.Equal(1L << 40, restored.Hidden);
        Assert.Equal(0, restored.NotSerialized);

        // The persistent listener survives the link and still calls Receiver.Hit.
        restored.onUse.Invoke();
        Assert.Equal(1, receiver.hits);
        Assert.Null(go.GetComponent<LinkBehaviour>());
        host.UnloadMod();
    }
}
