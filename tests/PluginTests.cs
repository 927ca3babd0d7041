/*
 * Checks that the DiagnosticLogs value in the .cfg decides both the load message and whether a
 * postfix is installed on SpeechController.SetSpeechActive.
 */
using HarmonyLib;
using Xunit;

namespace FastDialogue.Tests;

public class PluginTests
{
    // DiagnosticLogs do .cfg decide se os patches de diagnostico entram e escrevem.
    [Theory]
    [InlineData("true", "ligado")]
    [InlineData("false", "desligado")]
    public void DiagnosticLogsSettingDecidesWhetherDiagnosticsArePatched(string setting, string state)
    {
        using var plugin = new LoadedPlugin($"[Debug]\nDiagnosticLogs = {setting}\n");
        new SpeechController { name = "NPC" }.SetSpeechActive(true);

        Assert.Contains($"FastDialogue carregado (diagnóstico {state})", plugin.Output);
        bool on = setting == "true";
        Assert.Equal(on, plugin.Output.Contains("SpeechController.SetSpeechActive(True) em 'NPC'"));
        var info = Harmony.GetPatchInfo(typeof(SpeechController).GetMethod(nameof(SpeechController.SetSpeechActive)));
        // GetPatchInfo returns null for a method with no patches, hence the fallback to zero.
        Assert.Equal(on ? 1 : 0, info?.Postfixes.Count ?? 0);
    }
}
