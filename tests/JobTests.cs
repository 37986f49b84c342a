/*
 * Drives the game's behaviours through the stub engine and checks them with xUnit. xUnit makes a
 * new JobTests for each test, so the constructor first clears every object, resets timeScale and
 * lays a 20 × 20 ground whose top is y = 0. Tests then build objects through Arena, advance time
 * with Run and assert on velocities, positions, animator states or the stubs' records.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class JobTests {
    public JobTests() {
        Engine.Clear();
        Time.timeScale = 1;
        Arena.Box("Ground", Arena.Ground, new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20));
    }

    /// <summary>
    /// Each frame lasts fixedDeltaTime, so at timeScale 1 it runs exactly one FixedUpdate and
    /// physics step before Update.
    /// </summary>
    static void Run(int frames) {
        for (int i = 0; i < frames; i++) {
            Engine.Frame(Time.fixedDeltaTime);
        }
    }

    static GameObject Droplet(float x, float y) => UnityEngine.Object.Instantiate(Arena.Droplet("size"), new Vector3(x, y, 0), Quaternion.identity);

    // A blob that decides only when Decide lets it.
    static Blob Blob(int team, float x, float y = 0.5f) => Arena.Set(Arena.Blob(team, new Vector3(x, y, 0)), ("_timer", 1000f));

    /// <summary>
    /// Zeroes the timer Blob set, runs two frames, and returns the velocity then, which callers
    /// check for the jump or dash that followed.
    /// </summary>
    static Vector3 Decide(Blob blob) {
        Arena.Set(blob, ("_timer", 0f));
        Run(2);
        return blob.GetComponent<Rigidbody>().velocity;
    }

    [Fact]
    public void BlobDecides() {
        // Distances choose the cases: the blob at 0 is 3 from the droplet and 7.4 from the enemy,
        // both within Vision 8; the dasher at −6 is 1.4 from the enemy, within AttackRange 1.6,
        // and 9 from the droplet, beyond Vision.
        var (blob, dasher) = (Blob(1, 0), Blob(1, -6));
        Droplet(3, 0.2f);
        Blob(2, -7.4f);
        Assert.True(Decide(blob).y > 1 && (blob.transform.rotation * new Vector3(0, 0, 1)).x > 0.99f);
        Assert.True(Decide(dasher).x < -1 && dasher.GetComponent<Rigidbody>().velocity.y == 0);
    }

    [Fact]
    public void BlobEatsADroplet() {
        var droplet = Droplet(0, 0.2f);
        // The blob falls from y = 2 onto the droplet; the expected scale 4/3 is
        // SizeCurve.Evaluate(2).
        var blob = Blob(1, 0, 2);
        float eaten = 0;
        blob.OnAttributeChanged += (name, value) => eaten = value;
        Run(40);
        Assert.Equal((2, 2, 4 / 3f, false), (eaten, blob.Health, blob.transform.localScale.x, Engine.Objects.Contains(droplet)));
    }

    [Fact]
    public void DashAttack() {
        Arena.Director();
        var (blob, enemy) = (Blob(1, 0), Blob(2, -1.4f));
        blob.AddModAtt("size", 1);
        enemy.Health = 2.5f;
        Decide(blob);
        Run(10);
        Assert.Equal(0.5f, enemy.Health);
    }

    [Fact]
    public void BounceOrImpact() {
        // The wall spans x 1.5 to 2.5 and the blob 0.3 to 1.3; after landing, at 5 m/s it closes
        // the 0.2 gap in about two 0.02 s steps and is expected to come back with x velocity below
        // −1.
        Arena.Box("Wall", Arena.Wall, new Vector3(2, 1, 0), new Vector3(1, 2, 4));
        var body = Blob(1, 0.8f, 1).GetComponent<Rigidbody>();
        var animator = body.GetComponent<Animator>();
        Run(30);
        Assert.Equal("Impact", animator.State);
        body.velocity = new Vector3(5, 0, 0);
        Run(5);
        Assert.Equal(("Jump", true), (animator.State, body.velocity.x < -1));
    }

    [Fact]
    public void WinOrLose() {
        // Per case: each blob's team, the blobs placed at x = 0, 3, 6; the indices of blobs given
        // Hit(1), in order; the panel expected to play SlideDown, empty for none.
        foreach (var (teams, hits, panel) in new[] { ("211", "10", "Win panel"), ("122", "10", "Lose panel"), ("123", "01", "Lose panel"), ("123", "11", "") }) {
            Engine.Clear();
            Arena.Director();
            var blobs = teams.Select((team, i) => Blob(team - '0', 3 * i)).ToArray();
            Run(1);
            foreach (var hit in hits) {
                blobs[hit - '0'].Hit(1);
            }
            Assert.Equal(panel, string.Join("", Engine.Objects.Where(g => g.GetComponent<Animator>()?.State == "SlideDown").Select(g => g.name)));
        }
    }

    [Fact]
    public void GameSpeed() {
        Arena.Director();
        foreach (var key in "QEEEEEEEEEQ") {
            Input.Pressed.Add(key == 'Q' ? KeyCode.Q : KeyCode.E);
            Run(2);
        }
        Assert.Equal(7, Time.timeScale);
    }

    [Fact]
    public void DroppingDroplets() {
        var (dropper, _) = Arena.Build();
        // The second click, at the screen centre, follows (0, −14, 12) from (0, 14, −12) to the
        // ground's top at the origin, so a droplet DropHeight 3 above lies 3 from the origin
        // within the 0.01 sampling.
        foreach (var y in new[] { 600, 300 }) {
            dropper.Select(1);
            Input.mousePosition = new Vector3(400, y, 0);
            Input.Pressed.Add(0);
            Run(1);
        }
        var drop = Engine.Objects.Single(g => g.name == "speed droplet(Clone)").transform.position;
        Assert.True(Math.Abs(drop.magnitude - 3) < 0.01f && !Engine.Objects.Single(g => g.name == "Target").activeSelf);
    }

    [Fact]
    public void DropletLands() {
        Arena.Box("Wall", Arena.Wall, new Vector3(3, 0.5f, 0), Vector3.one);
        // Droplet 0 lands on the ground, droplet 1 on the wall, which GroundMask leaves out.
        // Children follow creation order, Drop then Splash, so "Splash Drop" means the first shows
        // its splash and the second still its drop; the inactive templates' children don't count.
        var droplets = new[] { Droplet(0, 1), Droplet(3, 2) };
        Run(30);
        Assert.Equal("Splash Drop", string.Join(" ", Engine.Objects.Where(g => g.activeInHierarchy && g.transform.parent).Select(g => g.name)));
        Assert.True(!droplets[0].GetComponent<Rigidbody>() && droplets[1].GetComponent<Rigidbody>());
    }

    [Fact]
    public void CameraTurn() {
        // timeScale 4 runs several fixed steps in this frame, yet the expected turn is 45 × 2 ×
        // 0.02 = 1.8°. Held is cleared after, since the engine never empties it.
        var camera = Arena.Add<RotateCamera>(new GameObject(), ("Sensitivity", 2f)).transform;
        Time.timeScale = 4;
        Input.Held.Add(1);
        Input.Axes["Mouse X"] = 45;
        Run(1);
        Input.Held.Clear();
        Assert.Equal(Quaternion.AngleAxis(45 * 2 * Time.fixedDeltaTime, Vector3.up), camera.rotation);
    }

    [Fact]
    public void SceneButtons() {
        string loads = "";
        SceneManager.BuildScenes = new[] { "A", "B", "C" };
        SceneManager.sceneLoaded += scene => loads += new GameObject(scene.name).name;
        var loader = new GameObject().AddComponent<SceneLoader>();
        loader.LoadScene("C");
        loader.LoadScene("D");
        loader.LoadNext();
        loader.RestartScene();
        loader.Quit();
        Assert.Equal(("CAA", "A", false), (loads, Engine.Objects.Single().name, Application.isPlaying));
    }

    [Fact]
    public void Colouring() {
        var sprite = Arena.Child(new GameObject(), "Sprite").AddComponent<SpriteRenderer>();
        var colorable = Arena.Add<Colorable>(sprite.transform.parent.gameObject, ("Renderers", new Renderer[] { sprite }), ("IsSprite", true));
        var block = new MaterialPropertyBlock();
        Run(1);
        colorable.SetColor(Color.red);
        sprite.GetPropertyBlock(block);
        Assert.Equal((Color.red, Color.red), (block.GetColor("_baseColor"), sprite.color));
    }

    [Fact]
    public void BlobAttributes() {
        var blob = Blob(1, 0);
        blob.AddModAtt("size", 2);
        blob.AddModAtt("size", 5);
        blob.RemoveModAtt("size", 3);
        Assert.Equal((4, 4), (blob.GetAttValue("size"), blob.GetAttMax("size")));
        blob.RemoveModAtt("size", 5);
        Assert.Equal(3, blob.GetAttValue("size"));
        Assert.Throws<NullReferenceException>(() => blob.GetAttValue("wings"));
    }

    [Fact]
    public void DrawsGizmos() {
        var blob = Blob(1, 1);
        Gizmos.WireSpheres.Clear();
        blob.SendMessage("OnDrawGizmosSelected");
        var centre = blob.transform.position;
        Assert.Equal(new[] { (Color.grey, centre, 8f), (Color.red, centre, 1.6f) }, Gizmos.WireSpheres);
    }
}
