/*
 * Checks the trace lines the plugin prints with DiagnosticLogs on. Each test loads the plugin
 * through LoadedPlugin, drives game methods through a Conversation or by hand, and searches the
 * captured console output. The expected counts follow the exact call sequence of
 * Conversation.Play.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using FastDialogue.Example;
using UnityEngine;
using Xunit;

namespace FastDialogue.Tests;

public class DiagTests
{
    /// <summary>
    /// ConfigFile keys its values by section and key together, so both must match for the setting
    /// to take effect.
    /// </summary>
    private const string Diagnostics = "[Debug]\nDiagnosticLogs = true\n";

    // Setup, rastro do Update no maximo a cada 0.5 s, OnDestroy; SetSpeechActive so quando muda.
    [Fact]
    public void SpeechAndBubbleAreTraced()
    {
        using var plugin = new LoadedPlugin(Diagnostics);
        var conversation = new Conversation(new[] { "Olá, detetive. Tudo bem?" });
        conversation.Play(new Dictionary<int, KeyCode>(), (_, _, _) => { });
        // This repeats the false that Play already set, and the count of two SetSpeechActive lines
        // below shows that the repeat is not traced.
        conversation.Npc.SetSpeechActive(false);

        Assert.Single(plugin.Lines("SpeechBubbleController.Setup texto=\"Olá, detetive. Tudo bem?\""));
        Assert.Single(plugin.Lines("SpeechBubbleController.OnDestroy setFinalText=True"));
        var traces = plugin.Lines("SpeechBubbleController.Update stringReveal=")
            .Select(l => float.Parse(Regex.Match(l, @" t=([\d.]+)\]").Groups[1].Value, CultureInfo.InvariantCulture))
            .ToList();
        // A 24-character speech at 40 characters per second, plus 1.5 s on screen, lives about 2.1
        // s, which leaves room for several traces 0.5 s apart.
        Assert.True(traces.Count >= 4);
        Assert.All(traces.Zip(traces.Skip(1)), p => Assert.True(p.Second - p.First >= 0.499f));
        Assert.Equal(2, plugin.Lines("SpeechController.SetSpeechActive(").Length);
    }

    // Painel de dialogo, opcoes e o [watch] durante o dialogo.
    [Fact]
    public void DialogAndOptionsAreTraced()
    {
        using var plugin = new LoadedPlugin(Diagnostics);
        LoadedPlugin.Play(new(), "Não vi nada.");

        Assert.Single(plugin.Lines("InteractionController.SetDialog(True)"));
        Assert.Single(plugin.Lines("InteractionController.SetDialog(False)"));
        Assert.Equal(2, plugin.Lines("DialogButtonController.SetSelectable(True) em 'Obrigado.'").Length);
        // Play also refreshes the options once with an empty list when the choice is made, but
        // that refresh reports zero options, so only the two ShowOptions calls match.
        Assert.Equal(2, plugin.Lines("RefreshDialogOptions -> opções=2 selecionáveis=2").Length);
        Assert.Contains(plugin.Lines("[watch] "), l => l.Contains("speechActive=True fila=0 bolha=True"));
    }

    [Fact]
    public void NullOptionsCountButAreNeverSelectableAndWatchLogsOnlyChanges()
    {
        using var plugin = new LoadedPlugin(Diagnostics);
        var player = new InteractionController();
        player.SetDialog(true);
        player.Update();
        // The state is the same as at the previous Update, so the expected list has no watch line
        // for this call.
        player.Update();
        // A null entry counts as an option but never as selectable, and the default new() entry is
        // not selectable either.
        player.RefreshDialogOptions(new() { null, new() { selectable = true }, new() });
        player.Update();
        player.SetDialog(false);
        player.Update();
        player.SetDialog(true);
        // Re-entering the dialog logs the state again even though it has not changed.
        player.Update();

        Assert.Single(plugin.Lines("RefreshDialogOptions -> opções=3 selecionáveis=1"));
        var watch = plugin.Lines("[watch] ").Select(l => l[(l.IndexOf("[watch] ") + 8)..].Trim());
        Assert.Equal(new[]
        {
            "sem speechController | opções=0 selecionáveis=0",
            "sem speechController | opções=3 selecionáveis=1",
            "sem speechController | opções=3 selecionáveis=1",
        }, watch);
    }
}
