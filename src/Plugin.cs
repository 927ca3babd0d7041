/*
 * Loads the plugin: it reads the debug and skip settings from the BepInEx config into the static
 * Diag and Skip fields, then applies Harmony patches class by class. Skip patches are always
 * applied. Diagnostic patches are applied only when DiagnosticLogs is true, so with it false none
 * of their hooks exist.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using UnityEngine;

namespace FastDialogue;

[BepInPlugin("com.pellelor.fastdialogue", "FastDialogue", "0.2.0")]
public class Plugin : BasePlugin
{
    // Patches do recurso de skip: sempre ativos. Custo ~zero enquanto Skip.Target
    // for IntPtr.Zero (a checagem sai cedo em cada Postfix/Prefix).
    private static readonly System.Type[] SkipPatches = new[]
    {
        typeof(SkipInputPatch),
        typeof(SkipBubblePatch),
        typeof(SkipBubbleDestroyPatch),
    };

    // Patches so de diagnostico (loga e le estado em toda mudanca): so entram
    // quando o diagnostico esta ligado.
    private static readonly System.Type[] DiagnosticPatches = new[]
    {
        typeof(SetSpeechActivePatch),
        typeof(SetSelectablePatch),
        typeof(BubbleSetupPatch),
        typeof(BubbleTracePatch),
        typeof(BubbleDestroyPatch),
        typeof(SetDialogPatch),
        typeof(RefreshDialogOptionsPatch),
        typeof(DialogWatch),
    };

    public override void Load()
    {
        // Diag.Write returns early while Log is null, so this assignment must come before any
        // patch that logs.
        Diag.Log = Log;
        // Read once at load, so changing it later only takes effect after a restart.
        Diag.Enabled = Config.Bind("Debug", "DiagnosticLogs", false,
            "Loga no console/LogOutput.log quando a fala começa/termina e quando as opções de diálogo liberam.").Value;
        Skip.Key = Config.Bind("Skip", "SkipKey", KeyCode.Mouse0,
            "Tecla que pula a fala do NPC durante o diálogo (Mouse0 = botão esquerdo).").Value;
        Skip.WholeAnswer = Config.Bind("Skip", "SkipWholeAnswer", false,
            "true: um clique pula a resposta inteira (todas as falas na fila). false: um clique por fala.").Value;
        Skip.MinVisibleSeconds = Config.Bind("Skip", "MinVisibleSeconds", 0.3f,
            "Tempo (s) que o texto completo fica na tela depois do clique, antes de sumir.").Value;

        var harmony = new Harmony("com.pellelor.fastdialogue");

        foreach (var type in SkipPatches)
            harmony.CreateClassProcessor(type).Patch();

        // DialogWatch and BubbleTracePatch hook the same Update methods as the skip patches.
        // Patching each class on its own keeps the skip hooks in place whatever this flag says.
        if (Diag.Enabled)
        {
            foreach (var type in DiagnosticPatches)
                harmony.CreateClassProcessor(type).Patch();
        }

        Log.LogInfo($"FastDialogue carregado (diagnóstico {(Diag.Enabled ? "ligado" : "desligado")})");
    }
}
