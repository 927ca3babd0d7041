/*
 * Tests skipping speech with a key. Some cases run a full Conversation through LoadedPlugin.Play,
 * with presses keyed by 0.05 s frame index. Others build a scene by hand and step it with Frame,
 * which runs the player's Update before each bubble's. The cfg text passed to LoadedPlugin picks
 * MinVisibleSeconds, SkipWholeAnswer or SkipKey for each case.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace FastDialogue.Tests;

public class SkipTests
{
    private const string First = "Olá, detetive. Tudo bem?";
    private const string Second = "Não vi nada.";

    // Um clique mostra a fala inteira, que some em MinVisibleSeconds; a proxima digita normal.
    [Fact]
    public void ClickSkipsOneSpeech()
    {
        using var plugin = new LoadedPlugin("[Skip]\nMinVisibleSeconds = 0.2\n");
        // At frame 6 (0.3 s), normal typing would have shown about 12 of the 24 characters, so a
        // full string on this frame shows that the skip worked.
        var frames = LoadedPlugin.Play(new() { [6] = KeyCode.Mouse0 }, First, Second); // clique em 0.3 s

        var click = frames.Single(f => f.Key == KeyCode.Mouse0);
        Assert.Equal(First.Length, click.Reveal);
        Assert.True(click.Onscreen <= 0.2f);
        // The bubble's last frame must fall within MinVisibleSeconds of the click, with a 0.001 s
        // float margin.
        Assert.True(frames.Last(f => f.Bubble == click.Bubble).T - click.T <= 0.2f + 0.001f);
        var next = frames.Where(f => f.Bubble != click.Bubble).ToList();
        Assert.Contains(next, f => f.Reveal > 0 && f.Reveal < Second.Length);
        // Twelve characters at 40 per second plus 1.5 s on screen gives about 1.8 s, so this shows
        // that the full on-screen time was kept.
        Assert.True(next.Last().T - next.First().T > SpeechBubbleController.OnscreenSeconds);
    }

    // Com SkipWholeAnswer um clique adianta todas as falas da resposta, ate a fala terminar.
    [Fact]
    public void WholeAnswerSkipsEverySpeechUntilItEnds()
    {
        // Diagnostics are turned on only to get the '[skip]' line checked at the end.
        using var plugin = new LoadedPlugin("[Debug]\nDiagnosticLogs = true\n[Skip]\nSkipWholeAnswer = true\n");
        var frames = LoadedPlugin.Play(new() { [6] = KeyCode.Mouse0 }, First, Second);

        var skipped = frames.SkipWhile(f => f.Key != KeyCode.Mouse0).ToList();
        Assert.Equal(2, skipped.Select(f => f.Bubble).Distinct().Count());
        Assert.All(skipped, f => Assert.Equal(f.Bubble.actualString.Length, f.Reveal));
        Assert.All(skipped, f => Assert.True(f.Onscreen <= 0.3f));
        Assert.Single(plugin.Lines("[skip] desligado (fala terminou)"));
    }

    [Fact]
    public void PressSoonAfterOptionsIsIgnoredAndALaterOneWorks()
    {
        using var plugin = new LoadedPlugin("");
        // With an empty cfg the defaults apply. The test expects a press 0.1 s after the options
        // were shown to be ignored and one at 0.2 s to work.
        var frames = LoadedPlugin.Play(new() { [2] = KeyCode.Mouse0, [4] = KeyCode.Mouse0 }, First); // 0.1 s e 0.2 s

        var presses = frames.Where(f => f.Key == KeyCode.Mouse0).ToList();
        Assert.True(presses[0].Reveal < First.Length);
        Assert.Equal(First.Length, presses[1].Reveal);
    }

    [Fact]
    public void OnlySkipKeySkips()
    {
        using var plugin = new LoadedPlugin("[Skip]\nSkipKey = Space\n");
        // Frame 8 is 0.4 s, when typing alone reaches 16 of the 24 characters.
        var frames = LoadedPlugin.Play(new() { [6] = KeyCode.Mouse0, [8] = KeyCode.Space }, First);

        Assert.True(frames.Single(f => f.Key == KeyCode.Mouse0).Reveal < First.Length);
        Assert.Equal(First.Length, frames.Single(f => f.Key == KeyCode.Space).Reveal);
    }

    // Cena montada a mao: dialogo aberto com o NPC falando e nenhuma opcao na tela.
    private readonly SpeechController _npc = new() { name = "NPC", speechActive = true };
    private readonly InteractionController _player = new() { dialogMode = true };

    /// <summary>
    /// The Actor links the player to _npc. No bubble is made here; each test creates its own with
    /// Bubble.
    /// </summary>
    public SkipTests() => _player.talkingTo = new Actor { speechController = _npc };

    private SpeechBubbleController Bubble(SpeechController sc)
    {
        var bubble = new SpeechBubbleController();
        bubble.Setup(new Speech { text = First }, sc);
        return bubble;
    }

    private void Frame(KeyCode key, params SpeechBubbleController[] bubbles)
    {
        // The clock moves first, so each bubble Update sees a 0.05 s step, which is two characters
        // when not skipped.
        Time.realtimeSinceStartup += 0.05f;
        Input.keyDownThisFrame = key;
        _player.Update();
        foreach (var bubble in bubbles) bubble.Update();
    }

    [Fact]
    public void PressWithNoBubbleIsIgnored()
    {
        using var plugin = new LoadedPlugin("");
        _npc.speechQueue.Add(new Speech { text = First });
        // The press comes while a speech is queued but no bubble exists, and the bubble made
        // afterwards must still type normally.
        Frame(KeyCode.Mouse0);
        var bubble = Bubble(_npc);
        Frame(KeyCode.None, bubble);

        Assert.True(bubble.stringReveal < First.Length);
    }

    [Fact]
    public void LeavingTheDialogDropsTheSkip()
    {
        using var plugin = new LoadedPlugin("");
        Frame(KeyCode.Mouse0, Bubble(_npc));
        // The test expects one frame outside dialog mode to drop the skip left by the earlier
        // click.
        _player.dialogMode = false;
        Frame(KeyCode.None);
        _player.dialogMode = true;
        var next = Bubble(_npc);
        Frame(KeyCode.None, next);

        Assert.True(next.stringReveal < First.Length);
    }

    [Fact]
    public void OtherNpcsBubbleIsNotTouched()
    {
        using var plugin = new LoadedPlugin("");
        var mine = Bubble(_npc);
        var other = Bubble(new SpeechController { name = "Outro" });
        Frame(KeyCode.Mouse0, mine, other);

        Assert.Equal(First.Length, mine.stringReveal);
        Assert.True(other.stringReveal < First.Length);
        // Update only lowers oncreenTime once the text is fully revealed, so an untouched bubble
        // still holds exactly 1.5 s.
        Assert.Equal(SpeechBubbleController.OnscreenSeconds, other.oncreenTime);
    }
}
