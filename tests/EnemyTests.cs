// J11 Enderman Thin Man, J12 Copper Golem Rugrat.
using System.Linq;
using BribeZa.Visuals;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace BribeZa.Tests;

public class EnemyTests
{
    readonly ITestOutputHelper output;
    public EnemyTests(ITestOutputHelper output) { this.output = output; }

    [Fact]
    public void Probe()
    {
        using var game = new Game();
        var thin = GameWorld.SpawnThinMan(Vector3.zero);
        var rugrat = GameWorld.SpawnRugrat(Vector3.right * 5);
        game.Frames(60);
        foreach (var l in game.Log) output.WriteLine(l);
        var anim = thin.GetComponentInChildren<EnemyThinManAnim>(true);
        output.WriteLine("thin renderers off: " + string.Join(",", anim.renderers.Select(r => r.forceRenderingOff)));
        var ender = anim.mesh.transform.Find("Thin man body/VBR Enderman");
        output.WriteLine("ender " + (ender ? ender.gameObject.activeInHierarchy.ToString() : "none"));
        var ps = thin.GetComponentsInChildren<ParticleSystem>(true);
        foreach (var p in ps) output.WriteLine(p.name + " " + p.particleCount);
        var ranim = rugrat.GetComponentInChildren<EnemyValuableThrowerAnim>(true);
        output.WriteLine("rug renderers off: " + string.Join(",", ranim.renderers.Select(r => r.forceRenderingOff)));
        var app = ranim.GetComponent<RugratAppearance>();
        output.WriteLine("golem " + app.Showing + " " + app.Rig?.Stage);
        var health = ranim.controller.GetComponent<EnemyHealth>();
        health.Hurt(30, Vector3.zero);
        game.Frames(1);
        output.WriteLine("golem " + app.Showing + " " + app.Rig?.Stage + " " + app.Rig.Body.GetComponent<MeshRenderer>().sharedMaterial.name);
        foreach (var s in Object.FindObjectsOfType<AudioSource>()) output.WriteLine("src " + s.name + " " + s.clip?.name + " " + s.volume + " " + s.pitch);
    }
}
