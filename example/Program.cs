/*
 * Builds three game levels in code by placing the game's components on new GameObjects, and plays
 * them from lines read on standard input. Start registers each level as a builder lambda and loads
 * the first one. All three builders go through Arena for the objects they share, and the laser and
 * bomb levels also add a bounce pad. Main prints a status line, then for each input line lets Run
 * pick a command: frames with keys held, a reported contact between two named colliders, or a
 * click on the restart button.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The host: builds the three scenes from the game's classes, as Unity's scene files would, and
/// plays them from typed commands. The art is blank placeholder sprites.
/// </summary>
public static class Example
{
    public static void Main()
    {
        Start();
        Console.WriteLine(Status());
        // ReadLine gives null at the end of input, which ends the loop and leads to Quit sending
        // OnApplicationQuit.
        for (string line; (line = Console.ReadLine()) != null;)
        {
            string said = Run(line);
            if (said != null)
                Console.WriteLine(said);
            Console.WriteLine(Status());
        }
        Engine.Quit();
    }

    /// <summary>
    /// Registers the scenes in sceneOrder's order and loads the first.
    /// </summary>
    public static void Start()
    {
        var playerSprites = new[] { Blank("Player1"), Blank("Player2"), Blank("Player3"), Blank("Player4") };
        var bombSprites = new[] { Blank("BombIdle"), Blank("BombHot"), Blank("BombCritical") };

        // Prefabs belong to no scene, so they get no Awake or Update and no Find call sees them;
        // the builders hand them to scene objects through fields.
        var fallingEffect = Engine.Prefab("FallingEffect");
        fallingEffect.AddComponent<SpriteRenderer>();
        fallingEffect.AddComponent<FallingSpriteEffect>();
        var warning = Engine.Prefab("Warning");
        warning.AddComponent<SpriteRenderer>();
        var laser = Engine.Prefab("Laser");
        laser.AddComponent<SpriteRenderer>();
        laser.AddComponent<BoxCollider2D>().isTrigger = true;
        laser.AddComponent<GrowingLaser>();
        var explosion = Engine.Prefab("Explosion");
        explosion.AddComponent<SpriteRenderer>();
        explosion.AddComponent<Explosion>();
        var sparks = Engine.Prefab("Sparks").AddComponent<ParticleSystem>();
        sparks.main.duration = 0.5f;
        sparks.main.startLifetime.constantMax = 0.3f;

        // A builder runs on each load of its scene, so every load gets fresh objects, while the
        // prefabs and sprites above are shared by all loads. Awake is held back while a builder
        // runs, so fields assigned after AddComponent are already set when any Awake runs.
        Engine.AddScene("LaserLevel", () =>
        {
            Arena(fallingEffect, playerSprites);
            var lasers = new GameObject("LaserManager").AddComponent<LaserManager>();
            lasers.firePoints = new[] { Point("FirePoint1", -9, 5, lasers), Point("FirePoint2", 9, 5, lasers) };
            lasers.targetPoints = new[] { Point("TargetPoint1", -9, -5, lasers), Point("TargetPoint2", 9, -5, lasers) };
            lasers.warningPrefab = warning;
            lasers.laserPrefab = laser;
            var lava = new GameObject("Lava");
            lava.AddComponent<SpriteRenderer>();
            lava.AddComponent<LavaScroll>().scrollSpeed = 0.5f;
            BouncePad();
        });
        Engine.AddScene("Bomb Scene", () =>
        {
            Arena(fallingEffect, playerSprites);
            var bomb = new GameObject("Bomb") { tag = "Bomb" };
            bomb.AddComponent<Rigidbody2D>();
            bomb.AddComponent<CircleCollider2D>();
            bomb.AddComponent<SpriteRenderer>();
            var script = bomb.AddComponent<Bomb>();
            script.explosionPrefab = explosion;
            (script.initialSprite, script.middleSprite, script.finalSprite) = (bombSprites[0], bombSprites[1], bombSprites[2]);
            Child("BombText", bomb.transform).AddComponent<TextMeshProUGUI>();
            BouncePad();
        });
        Engine.AddScene("SwordScene", () =>
        {
            foreach (var player in Arena(fallingEffect, playerSprites))
            {
                // The sword is parented to its player 0.8 below it in the player's local frame, so
                // it follows the player's position and rotation.
                var sword = Child("Sword" + player.playerId, player.transform, "Sword");
                sword.transform.localPosition = new Vector3(0, -0.8f, 0);
                sword.AddComponent<BoxCollider2D>().isTrigger = true;
                sword.AddComponent<SwordScript>().sparkParticleSystem = sparks;
            }
        });
        SceneManager.LoadScene("LaserLevel");
        // LoadScene only records the index; this empty frame runs the pending load at its end,
        // building LaserLevel and waking its objects, so the first Status call finds an active
        // scene. Their Start messages come on the next frame.
        Engine.Step(0);
    }

    /// <summary>
    /// Runs one typed command; returns a line to print besides the status, or null.
    /// </summary>
    public static string Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A leading number is a play command only if every other word names a KeyCode exactly,
        // case included: "1 Space" plays 50 frames with Space held, while "1 space" matches no
        // branch and is reported unknown.
        if (words.Length > 0 && float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)
            && words.Skip(1).All(key => Enum.IsDefined(typeof(KeyCode), key)))
        {
            Play(seconds, words.Skip(1).Select(Enum.Parse<KeyCode>).ToArray());
        }
        else if (words.Length == 3 && (words[0] == "touch" || words[0] == "leave"))
        {
            // Both names are looked up among colliders on active scene objects; if one is missing,
            // it is reported and nothing is sent.
            Collider2D a = Find(words[1]), b = Find(words[2]);
            if (a == null || b == null)
                return "There is no object named " + (a == null ? words[1] : words[2]);
            if (words[0] == "touch")
                Engine.Touch(a, b);
            else
                Engine.Leave(a, b);
        }
        else if (line.Trim() == "click")
        {
            // The panel is inactive until it is shown, so the search includes inactive objects;
            // the click runs the button's listeners whether or not the panel is visible.
            Object.FindObjectOfType<WinnerPanel>(true).restartButton.onClick.Invoke();
        }
        else
        {
            // Anything else, an empty line included, is echoed back as unknown and runs no frame.
            return "Unknown command: " + line;
        }
        return null;
    }

    /// <summary>
    /// Plays frames of 0.02 s for that long with those keys held down.
    /// </summary>
    public static void Play(float seconds, params KeyCode[] keys)
    {
        Engine.Hold(keys);
        // The frame count is seconds / 0.02, rounded: 0.3 gives 15 frames, and any time under
        // about 0.01 s, or a negative one, gives none, though the keys are still set and released.
        for (int i = 0; i < Math.Round(seconds / 0.02f); i++)
            Engine.Step(0.02f);
        // Releasing every key afterwards means keys are down only within their own command.
        Engine.Hold();
    }

    /// <summary>
    /// The collider of the first object of a loaded scene whose name starts with the word.
    /// </summary>
    public static Collider2D Find(string word) =>
        Object.FindObjectsOfType<Collider2D>().FirstOrDefault(c => c.name.StartsWith(word));

    /// <summary>
    /// Shows the scene name, the game time, the text of every TextMeshProUGUI on an active scene
    /// object, and each player's name, position and isAlive flag; inactive or destroyed objects are
    /// left out.
    /// </summary>
    public static string Status() =>
        $"{SceneManager.GetActiveScene().name} t={Time.time:F2} | "
        + string.Join(" | ", Object.FindObjectsOfType<TextMeshProUGUI>().Select(t => t.text)) + " | "
        + string.Join(" ", Object.FindObjectsOfType<PlayerScript>().Select(p => $"{p.name} {p.transform.position} {(p.isAlive ? "alive" : "dead")}"));

    // What every scene holds: camera, manager, UI, hit stop, boundary and the four players.
    static PlayerScript[] Arena(GameObject fallingEffect, Sprite[] sprites)
    {
        new GameObject("Main Camera").AddComponent<CameraShake>().transform.position = new Vector3(0, 0, -10);
        new GameObject("GameManager") { tag = "GameManager" }.AddComponent<GameManager>().fallingSpriteEffectPrefab = fallingEffect;
        var canvas = new GameObject("Canvas").transform;
        Child("ScoreText", canvas, "ScoreText").AddComponent<TextMeshProUGUI>();
        var flash = Child("Flash", canvas);
        // flashImage is a non-public field of ScreenFlash, so Set writes it by reflection; the
        // Image sits on the same Flash object.
        Set(flash.AddComponent<ScreenFlash>(), "flashImage", flash.AddComponent<Image>());
        var panel = Child("WinnerPanel", canvas);
        var winnerPanel = panel.AddComponent<WinnerPanel>();
        winnerPanel.winnerText = Child("WinnerText", panel.transform).AddComponent<TextMeshProUGUI>();
        winnerPanel.restartButton = Child("Restart", panel.transform).AddComponent<Button>();
        // The panel is turned off before the scene's Awake pass, so WinnerPanel and its children
        // wake only when the panel is first activated.
        panel.SetActive(false);
        new GameObject("HitStop").AddComponent<HitStop>();
        var boundary = new GameObject("Boundary") { tag = "Boundary" }.AddComponent<BoxCollider2D>();
        // Centred on the origin, the trigger spans x from -10 to 10 and y from -6 to 6, which
        // encloses every fire, target, pad and player position set here.
        boundary.size = new Vector2(20, 12);
        boundary.isTrigger = true;

        var players = new PlayerScript[4];
        for (int i = 0; i < players.Length; i++)
        {
            var go = new GameObject("P" + (i + 1)) { tag = "Player" };
            // i = 0..3 places P1 at (-3, 2), P2 at (3, 2), P3 at (-3, -2) and P4 at (3, -2); even
            // indexes join Blue and odd ones Red, so Blue starts on the left and Red on the right.
            go.transform.position = new Vector3(i % 2 == 0 ? -3 : 3, i < 2 ? 2 : -2, 0);
            var rb = go.AddComponent<Rigidbody2D>();
            go.AddComponent<CircleCollider2D>();
            go.AddComponent<SpriteRenderer>();
            var player = players[i] = go.AddComponent<PlayerScript>();
            player.playerId = player.controlScheme = i + 1;
            player.team = i % 2 == 0 ? PlayerScript.Team.Blue : PlayerScript.Team.Red;
            (player.player1Sprite, player.player2Sprite, player.player3Sprite, player.player4Sprite) = (sprites[0], sprites[1], sprites[2], sprites[3]);
            var dust = Child("Dust", go.transform).AddComponent<ParticleSystem>();
            var particles = go.AddComponent<ParticleController>();
            // rb and movementParticle are non-public fields of ParticleController; the dust system
            // sits on a child object named Dust.
            Set(particles, "rb", rb);
            Set(particles, "movementParticle", dust);
        }
        return players;
    }

    static void BouncePad()
    {
        var pad = new GameObject("BouncePad");
        pad.transform.position = new Vector3(0, -4, 0);
        pad.AddComponent<BoxCollider2D>();
        pad.AddComponent<BouncePad>();
    }

    static Sprite Blank(string name) => new Sprite { name = name };

    static GameObject Child(string name, Transform parent, string tag = "Untagged")
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.parent = parent;
        return go;
    }

    static Transform Point(string name, float x, float y, Component parent)
    {
        // The manager sits at the origin with no rotation, so the world position set next is also
        // the child's local position.
        var point = Child(name, parent.transform).transform;
        point.position = new Vector3(x, y, 0);
        return point;
    }

    // Private [SerializeField] fields are set by name, as Unity's serializer does.
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
