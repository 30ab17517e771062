/*
 * Plays the example game through scripted frames and text commands and checks what a player would
 * see: thrust and spin, pushes, falls, scoring and scene changes, lasers, bombs, swords, bounce
 * pads, screen effects and the winner panel. Every test starts from a reset engine with the
 * example started, and the engine is the only state tests share. Helpers find scene objects by
 * name, send commands through Example.Run and advance time with Example.Play. Round and level wins
 * are built from boundary exits, so the timings in WinRound and WinLevel set the pace most
 * assertions rely on.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The engine is one global state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game through the example's scenes from an empty engine and checks what a player sees.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Score text expected at game start and right after a level change, compared exactly including
    /// the color markup.
    /// </summary>
    const string NoScore = "<color=blue>Blue: 0</color>  <color=red>Red: 0</color>";

    /// <summary>
    /// xUnit builds a new instance for each test, so Reset and then Start run before every test and
    /// nothing from an earlier test's scene survives.
    /// </summary>
    public GameTests()
    {
        Engine.Reset();
        Example.Start();
    }

    /// <summary>
    /// Includes inactive objects and returns the first exact name match, or null when none exists;
    /// tests use that null to tell that clones such as Warning(Clone) are gone.
    /// </summary>
    static T Named<T>(string name) where T : Component =>
        Object.FindObjectsOfType<T>(true).FirstOrDefault(c => c.name == name);

    /// <summary>
    /// Players are named P1 to P4; P1 and P3 are one team and P2 and P4 the other, since removing
    /// P2 and P4 scores for Blue.
    /// </summary>
    static PlayerScript Player(int id) => Named<PlayerScript>("P" + id);
    static Rigidbody2D Body(string name) => Named<Rigidbody2D>(name);
    static string Score => Named<TextMeshProUGUI>("ScoreText").text;
    static string ActiveScene => SceneManager.GetActiveScene().name;
    static Vector3 CameraPosition => CameraShake.Instance.transform.position;
    /// <summary>
    /// Positions and velocities come from physics steps, so they are compared within a distance of
    /// 0.01 rather than exactly.
    /// </summary>
    static bool Near(Vector3 a, Vector3 b) => (a - b).magnitude < 0.01f;

    /// <summary>
    /// Any non-null result from Example.Run fails the test.
    /// </summary>
    static void Run(string command) => Assert.Null(Example.Run(command));

    static void Load(string scene)
    {
        // One 0.02 s step follows the load so the new scene's objects exist before the test looks
        // them up.
        SceneManager.LoadScene(scene);
        Example.Play(0.02f);
    }

    // The loser and its teammate leave the boundary; the next round starts 2 s later.
    static void WinRound(int loser)
    {
        Run($"leave P{loser} Boundary");
        Run($"leave P{loser + 2} Boundary");
        // 2.1 s is just past the 2 s round delay.
        Example.Play(2.1f);
    }

    /// <summary>
    /// Three round wins, then one more second: in the level test the scene is still unchanged 2.9 s
    /// after the third round's deaths and has changed by 3.1 s, which is 2.1 + 1 here.
    /// </summary>
    static void WinLevel(int loser)
    {
        WinRound(loser);
        WinRound(loser);
        WinRound(loser);
        Example.Play(1);
    }

    [Fact]
    public void HeldKeyThrustsAtMaxSpeedAndReleasedKeySpins()
    {
        Example.Play(0.5f);
        // With no keys held, after half a second P1 and P3 face left (up.x below -0.5) and P2 and
        // P4 do not.
        Assert.Equal(new[] { true, false, true, false }, new[] { 1, 2, 3, 4 }.Select(id => Player(id).transform.up.x < -0.5f));
        Example.Play(4, KeyCode.Space);
        // After 4 s of Space, P1 moves opposite its up direction at a speed of exactly 5.
        Assert.True(Near(-Player(1).transform.up * 5, Body("P1").velocity));
        Assert.Equal(new[] { true, true, true, true },
            new[] { 1, 2, 3, 4 }.Select(id => Player(id).GetComponent<SpriteRenderer>().sprite.name == "Player" + id));

        // The same thrust at four times the frame rate gives the same speed.
        Engine.Hold(KeyCode.Return);
        // 40 steps of 0.005 s make the same 0.2 s as the Backspace run below, so P2's speed under
        // Return is compared with P4's to three decimal places.
        for (int frame = 0; frame < 40; frame++)
            Engine.Step(0.005f);
        float speed = Body("P2").velocity.magnitude;
        Example.Play(0.2f, KeyCode.Backspace);
        Assert.Equal(speed, Body("P4").velocity.magnitude, 3);
    }

    [Fact]
    public void TouchingPlayersPushEachOtherWithTheOthersForce()
    {
        // Each body gets the other player's force: P2 moves at (4, 0) from P1's pushForce of 4,
        // and P1 moves at (-3, 0) from P2's unchanged force of 3.
        Player(1).pushForce = 4;
        Run("touch P1 P2");
        Assert.Equal(new Vector2(4, 0), Body("P2").velocity);
        Assert.Equal(new Vector2(-3, 0), Body("P1").velocity);
    }

    [Fact]
    public void PlayerLeavingTheBoundaryFallsAndIsRemoved()
    {
        // The reference is taken first; once the object is destroyed, Unity's == reports it as
        // null while isAlive can still be read.
        var player = Player(1);
        Run("leave P1 Boundary");
        Example.Play(1);
        var effect = Object.FindObjectOfType<FallingSpriteEffect>();
        Assert.False(player.isAlive);
        Assert.True(player == null);
        Assert.Equal("Player1", effect.GetComponent<SpriteRenderer>().sprite.name);
        // After one second the falling copy has dropped below y 1.5, shrunk below 0.6 and turned
        // so its up points downward.
        Assert.True(effect.transform.position.y < 1.5f && effect.transform.localScale.x < 0.6f && effect.transform.up.y < 0);
        // 1 + 1.06 s after the fall starts the effect is destroyed.
        Example.Play(1.06f);
        Assert.Null(Object.FindObjectOfType<FallingSpriteEffect>());
    }

    [Fact]
    public void LastTeamStandingScoresAndTheArenaReloads()
    {
        // Blue scores within 0.1 s and its two players remain until the arena reloads 2 s later
        // with all four alive.
        Run("leave P2 Boundary");
        Run("leave P4 Boundary");
        Example.Play(0.1f);
        Assert.Equal("<color=blue>Blue: 1</color>  <color=red>Red: 0</color>", Score);
        Assert.Equal(2, Object.FindObjectsOfType<PlayerScript>().Length);
        Example.Play(2);
        Assert.Equal("<color=blue>Blue: 1</color>  <color=red>Red: 0</color>", Score);
        Assert.Equal(4, Object.FindObjectsOfType<PlayerScript>().Count(p => p.isAlive));

        // When both teams leave together nobody scores.
        foreach (var id in new[] { 1, 2, 3, 4 })
            Run($"leave P{id} Boundary");
        Example.Play(2.1f);
        Assert.Equal("<color=blue>Blue: 1</color>  <color=red>Red: 0</color>", Score);
        Assert.Equal(4, Object.FindObjectsOfType<PlayerScript>().Count(p => p.isAlive));
    }

    [Fact]
    public void ThreeRoundsWinTheLevelAndTheNextSceneStartsAtZero()
    {
        WinRound(2);
        WinRound(2);
        // The third round is played by hand so the score of 3 can be read before the scene changes
        // between 2.9 s and 3.1 s.
        Run("leave P2 Boundary");
        Run("leave P4 Boundary");
        Example.Play(2.9f);
        Assert.Equal("LaserLevel", ActiveScene);
        Assert.Equal("<color=blue>Blue: 3</color>  <color=red>Red: 0</color>", Score);
        Example.Play(0.2f);
        Assert.Equal("Bomb Scene", ActiveScene);
        Assert.Equal(NoScore, Score);
        // Red wins the Bomb Scene from zero, and the score is zero again in SwordScene.
        WinLevel(1);
        Assert.Equal("SwordScene", ActiveScene);
        Assert.Equal(NoScore, Score);
    }

    [Fact]
    public void WinningSwordSceneShowsTheWinnerPanel()
    {
        // SwordScene is where a level win shows the winner panel and the scene stays loaded.
        Load("SwordScene");
        WinLevel(1);
        var panel = Object.FindObjectOfType<WinnerPanel>();
        Assert.Equal("<color=red>Team Red</color> Wins!", panel.winnerText.text);
        Assert.Equal("SwordScene", ActiveScene);
    }

    [Fact]
    public void RestartButtonHidesThePanelAndStartsOverAtZero()
    {
        Load("SwordScene");
        WinLevel(2);
        // The click removes the panel at once; one frame later the first level is back with no
        // score.
        Run("click");
        Assert.Null(Object.FindObjectOfType<WinnerPanel>());
        Example.Play(0.02f);
        Assert.Equal("LaserLevel", ActiveScene);
        Assert.Equal(NoScore, Score);
    }

    [Fact]
    public void LaserWarnsThenBurnsAlongTheSameLine()
    {
        Example.Play(0.1f);
        // Within 0.1 s exactly one fire/target pair has the warning at its midpoint, with the
        // warning's rotated x scale spanning the whole segment.
        var warning = Named<SpriteRenderer>("Warning(Clone)").transform;
        var manager = Object.FindObjectOfType<LaserManager>();
        var lines = from fire in manager.firePoints from target in manager.targetPoints select (fire.position, target.position);
        Assert.Single(lines, l => Near((l.Item1 + l.Item2) / 2, warning.position)
            && Near(warning.rotation * new Vector3(warning.localScale.x, 0, 0), l.Item2 - l.Item1));
        Vector3 warningAt = warning.position, warningUp = warning.up;
        // The warning is still present 1.48 s after start and gone at 1.52 s, replaced by a laser
        // at the same position and angle.
        Example.Play(1.38f);
        Assert.NotNull(Named<SpriteRenderer>("Warning(Clone)"));
        Example.Play(0.04f);
        Assert.Null(Named<SpriteRenderer>("Warning(Clone)"));
        var laser = Object.FindObjectOfType<GrowingLaser>().transform;
        Assert.True(Near(warningAt, laser.position) && Near(warningUp, laser.up));

        // A laser kill leaves no falling effect.
        Run("touch Laser P1");
        Assert.False(Player(1).isAlive);
        Assert.Null(Object.FindObjectOfType<FallingSpriteEffect>());
        Example.Play(1);
        Assert.Null(Object.FindObjectOfType<GrowingLaser>());
        // Waits up to 410 frames of 0.02 s, which is 8.2 s, for the next warning.
        for (int frame = 0; frame < 410 && Named<SpriteRenderer>("Warning(Clone)") == null; frame++)
            Example.Play(0.02f);
        Assert.NotNull(Named<SpriteRenderer>("Warning(Clone)"));
    }

    [Fact]
    public void BombCountsDownAlarmsAndExplodes()
    {
        Load("Bomb Scene");
        var bomb = Object.FindObjectOfType<Bomb>();
        var sprite = bomb.GetComponent<SpriteRenderer>();
        var text = bomb.GetComponentInChildren<TextMeshProUGUI>();
        var flash = Object.FindObjectOfType<Image>();
        Run("touch P1 Bomb");
        // The touch pushes the bomb along normalized (3, -2) scaled by the bomb's own pushForce.
        Assert.True(Near(new Vector3(3, -2, 0).normalized * bomb.pushForce, Body("Bomb").velocity));
        // Zeroing the velocity before any step keeps the bomb at the origin, where the explosion
        // is later expected.
        Body("Bomb").velocity = Vector2.zero;

        Example.Play(0.02f);
        // Timeline from load: 10 and the initial sprite at 0.02 s, 7 and the middle sprite at 3.02
        // s, 4 with the final sprite and the alarm flash at 6.12 s, 1 at 9.96 s, and at 10.02 s
        // the bomb is gone, the flash cleared, the camera moved and the explosion at the origin.
        Assert.Equal(("10", bomb.initialSprite), (text.text, sprite.sprite));
        Example.Play(3f);
        Assert.Equal(("7", bomb.middleSprite), (text.text, sprite.sprite));
        Example.Play(3.1f);
        Assert.Equal(("4", bomb.finalSprite), (text.text, sprite.sprite));
        Assert.True(flash.color.a > 0.05f);
        Example.Play(3.84f);
        Assert.Equal("1", text.text);
        var cameraAt = CameraPosition;
        Example.Play(0.06f);
        Assert.True(bomb == null);
        Assert.Equal(Color.clear, flash.color);
        Assert.NotEqual(cameraAt, CameraPosition);
        Assert.True(Near(Vector3.zero, Object.FindObjectOfType<Explosion>().transform.position));
    }

    [Fact]
    public void ExplosionGrowsKillsAndEndsWithTheRound()
    {
        Load("Bomb Scene");
        Example.Play(10.1f);
        var explosion = Object.FindObjectOfType<Explosion>().transform;
        float scale = explosion.localScale.x;
        Example.Play(0.1f);
        Assert.True(explosion.localScale.x > scale);
        // Explosion kills, like laser kills, leave no falling effect.
        Run("touch Explosion P1");
        Assert.False(Player(1).isAlive);
        Assert.Null(Object.FindObjectOfType<FallingSpriteEffect>());
        Example.Play(9.5f);
        // 9.6 s after first being found, the explosion's x scale is exactly 20.
        Assert.Equal(20, explosion.localScale.x);
        Run("touch Explosion P3");
        Run("touch Explosion P2");
        // With P1 and P3 dead the round is decided; the explosion outlives the touches and is gone
        // one frame later.
        Assert.False(explosion == null);
        Example.Play(0.02f);
        Assert.True(explosion == null);
    }

    [Fact]
    public void SwordsKillOthersAndClashWithEachOther()
    {
        Load("SwordScene");
        Example.Play(0.3f);
        var cameraAt = CameraPosition;
        // A sword touching its own player does nothing, while Sword1 kills P2, sets Time.timeScale
        // to 0 and shakes the camera.
        Run("touch Sword3 P3");
        Assert.True(Player(3).isAlive);
        Run("touch Sword1 P2");
        Assert.False(Player(2).isAlive);
        Assert.Equal(0, Time.timeScale);
        Assert.NotEqual(cameraAt, CameraPosition);

        Example.Play(0.5f);
        Run("touch Sword1 Sword4");
        Vector3 apart = Player(1).transform.position - Player(4).transform.position;
        Vector2 push = Body("P1").velocity;
        // The dot products show each clashing player pushed away from the other and not toward it.
        Assert.True(apart.x * push.x + apart.y * push.y > 0 && apart.x * Body("P4").velocity.x + apart.y * Body("P4").velocity.y < 0);
        var sparks = Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name == "Sparks(Clone)" && p.isPlaying);
        Assert.True(sparks > 0);
        // A clash repeated at once changes neither P1's velocity nor the number of sparks, and the
        // sparks are gone after a second.
        Run("touch Sword1 Sword4");
        Assert.Equal(push, Body("P1").velocity);
        Assert.Equal(sparks, Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name == "Sparks(Clone)"));
        Example.Play(1);
        Assert.Null(Named<ParticleSystem>("Sparks(Clone)"));
    }

    [Fact]
    public void BouncePadThrowsPlayersAndBombsAway()
    {
        Example.Play(0.5f, KeyCode.Tab);
        var pad = Named<BouncePad>("BouncePad").transform;
        var player = Player(3).transform;
        var cameraAt = CameraPosition;
        Run("touch P3 BouncePad");
        // The pad throws P3 at speed 8 directly away from the pad's position and shakes the
        // camera.
        Assert.True(Near((player.position - pad.position).normalized * 8, Body("P3").velocity));
        Assert.NotEqual(cameraAt, CameraPosition);
        // With its tag cleared, P1 is left untouched by the pad.
        Player(1).tag = "Untagged";
        Run("touch P1 BouncePad");
        Assert.Equal(Vector2.zero, Body("P1").velocity);

        Load("Bomb Scene");
        Run("touch Bomb BouncePad");
        // The bomb is thrown at (0, 8) with rotation frozen, and the freeze is lifted by 0.22 s
        // later.
        Assert.Equal(new Vector2(0, 8), Body("Bomb").velocity);
        Assert.True(Body("Bomb").freezeRotation);
        Example.Play(0.22f);
        Assert.False(Body("Bomb").freezeRotation);
    }

    [Fact]
    public void ScreenFlashFadesAndAlarmPulsesUntilStopped()
    {
        var flash = ScreenFlash.Instance;
        var image = Object.FindObjectOfType<Image>();
        var red = new Color(1, 0, 0, 1);
        Example.Play(0.02f);
        flash.StartCoroutine(flash.Flash(red, 1));
        // The flash starts at full red and fades linearly: alpha near 0.5 halfway through and
        // exactly clear after its full second.
        Assert.True(image.color.r > 0.95f && image.color.a > 0.95f);
        Example.Play(0.5f);
        Assert.InRange(image.color.a, 0.4f, 0.6f);
        Example.Play(0.5f);
        Assert.Equal(Color.clear, image.color);

        // The alarm pulses, near full at 0.5 s and near zero at 1 s; StopAlarm clears the image
        // immediately and it stays clear.
        flash.StartAlarm(red, 1);
        Example.Play(0.5f);
        Assert.True(image.color.a > 0.85f);
        Example.Play(0.5f);
        Assert.True(image.color.a < 0.15f);
        Example.Play(0.25f);
        flash.StopAlarm();
        Assert.Equal(Color.clear, image.color);
        Example.Play(0.25f);
        Assert.Equal(Color.clear, image.color);
    }

    [Fact]
    public void CameraShakeStaysWithinMagnitudeAndReturns()
    {
        var start = CameraPosition;
        bool moved = false;
        // Twenty frames of 0.02 s cover 0.4 s of the shake, with every offset within the 0.3
        // magnitude; 0.2 s later the camera is back exactly.
        CameraShake.Instance.Shake(0.5f, 0.3f);
        for (int frame = 0; frame < 20; frame++)
        {
            Example.Play(0.02f);
            Assert.InRange(CameraPosition.x - start.x, -0.3f, 0.3f);
            Assert.InRange(CameraPosition.y - start.y, -0.3f, 0.3f);
            moved |= CameraPosition != start;
        }
        Assert.True(moved);
        Example.Play(0.2f);
        Assert.Equal(start, CameraPosition);
    }

    [Fact]
    public void HitStopFreezesTimeOnceThenRestoresTheScale()
    {
        Time.timeScale = 0.5f;
        HitStop.Instance.Freeze(0.1f);
        // The second Freeze does not extend the first: time resumes between 0.08 s and 0.12 s, at
        // the 0.5 scale set before freezing.
        HitStop.Instance.Freeze(1);
        Assert.Equal(0, Time.timeScale);
        Example.Play(0.08f);
        Assert.Equal(0, Time.timeScale);
        Example.Play(0.04f);
        Assert.Equal(0.5f, Time.timeScale);
        Example.Play(1);
        Assert.Equal(0.5f, Time.timeScale);
    }

    [Fact]
    public void LavaScrollsByATenthOfItsSpeed()
    {
        var lava = Object.FindObjectOfType<LavaScroll>();
        Example.Play(2);
        // After 2 s the texture offset is 2 × scrollSpeed / 10.
        Assert.Equal(lava.scrollSpeed / 10 * 2, lava.GetComponent<Renderer>().material.GetTextureOffset("_MainTex").x, 3);
    }

    [Fact]
    public void DustPlaysWhileFastAndStopsWhenSlow()
    {
        // Dust plays while P1 is thrusting and stops within 1.5 s of release.
        var dust = Player(1).GetComponentInChildren<ParticleSystem>();
        Example.Play(1, KeyCode.Space);
        Assert.True(dust.isPlaying);
        Example.Play(1.5f);
        Assert.False(dust.isPlaying);
    }

    [Fact]
    public void DeathsAfterTheRoundIsDecidedScoreNothingAndCountOnce()
    {
        Run("leave P2 Boundary");
        // Killing P2 a second time adds no second falling effect.
        Player(2).HandleDeath(false);
        Assert.Single(Object.FindObjectsOfType<FallingSpriteEffect>());
        Run("leave P4 Boundary");
        Example.Play(0.1f);
        // Deaths in the 2 s before the reload leave Blue at 1, and at the level win they leave the
        // score at 3 before Bomb Scene loads.
        Run("leave P1 Boundary");
        Run("leave P3 Boundary");
        Example.Play(2);
        Assert.Equal("<color=blue>Blue: 1</color>  <color=red>Red: 0</color>", Score);

        WinRound(2);
        Run("leave P2 Boundary");
        Run("leave P4 Boundary");
        Example.Play(0.1f);
        Run("leave P1 Boundary");
        Run("leave P3 Boundary");
        Example.Play(2.5f);
        Assert.Equal("<color=blue>Blue: 3</color>  <color=red>Red: 0</color>", Score);
        Assert.DoesNotContain(Object.FindObjectsOfType<PlayerScript>(), p => p.isAlive);
        Example.Play(0.5f);
        Assert.Equal("Bomb Scene", ActiveScene);
    }

    [Fact]
    public void TeamIndexOutsideTheTeamsChangesNoScore()
    {
        // Team indexes 2 and -1 leave both scores at zero, even after the round delay.
        GameManager.Instance.TeamWonRound(2);
        GameManager.Instance.TeamWonRound(-1);
        Example.Play(2.1f);
        Assert.Equal(NoScore, Score);
    }

    [Fact]
    public void WinnerPanelShowsEachKindOfResult()
    {
        var panel = Object.FindObjectOfType<WinnerPanel>(true);
        foreach (var (show, text) in new (Action, string)[]
        {
            (() => panel.ShowTeamWinner("Green"), "Team Green Wins!"),
            (panel.ShowTie, "It's a Tie!"),
            (() => panel.ShowWinner(2), "Player 2 Wins!"),
        })
        {
            // The panel is hidden before each call, so activeSelf shows that each method activates
            // it; for Green the text carries no color tag.
            panel.gameObject.SetActive(false);
            show();
            Assert.Equal(text, panel.winnerText.text);
            Assert.True(panel.gameObject.activeSelf);
        }
    }
}
