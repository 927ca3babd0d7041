using System;
using BepInEx.Logging;
using UnityEngine;

namespace FastDialogue;

// Diagnostico: loga no console (LogOutput.log) o instante em que a
// fala do NPC termina e quando as opcoes de resposta do dialogo liberam.
internal static class Diag
{
    /// <summary>
    /// Set from BepInEx's logger in Load; until then Write drops every message instead of throwing.
    /// </summary>
    internal static ManualLogSource Log;
    /// <summary>
    /// Overwritten by the DiagnosticLogs setting in Load, which defaults to false, so the true here
    /// only holds before Load runs.
    /// </summary>
    internal static bool Enabled = true;

    internal static void Write(string msg)
    {
        if (!Enabled || Log == null) return;
        // Wall-clock time plus realtimeSinceStartup, so lines can be matched against both the log
        // and in-game timings, e.g. "[14:02:31.417 t=85.30] ...".
        Log.LogInfo($"[{DateTime.Now:HH:mm:ss.fff} t={Time.realtimeSinceStartup:F2}] {msg}");
    }
}

// Liga/desliga das falas de um NPC (SetSpeechActive).
[HarmonyLib.HarmonyPatch(typeof(SpeechController), nameof(SpeechController.SetSpeechActive))]
internal static class SetSpeechActivePatch
{
    // Guarda-se o ultimo valor por instancia (ponteiro unico) e o log so e
    // emitido quando o valor realmente muda.
    private static readonly System.Collections.Generic.Dictionary<IntPtr, bool> _last = new();

    private static void Postfix(SpeechController __instance, bool val)
    {
        try
        {
            // Keyed by native pointer because Il2Cpp wrappers for the same object may differ; an
            // unchanged value returns early, so repeated calls each frame log nothing.
            if (_last.TryGetValue(__instance.Pointer, out var prev) && prev == val)
                return;
            // Entries are never removed, so the dictionary grows by one per controller ever seen.
            _last[__instance.Pointer] = val;
            // -1 marks a null queue, distinct from an empty one (0).
            var queue = __instance.speechQueue != null ? __instance.speechQueue.Count : -1;
            Diag.Write($"SpeechController.SetSpeechActive({val}) em '{__instance.name}' " +
                       $"fila={queue} speechDelay={__instance.speechDelay:F2}");
        }
        catch (Exception e) { Diag.Write("SetSpeechActivePatch erro: " + e.Message); }
    }
}

// Quando uma opcao de resposta fica (ou deixa de ser) selecionavel.
[HarmonyLib.HarmonyPatch(typeof(DialogButtonController), nameof(DialogButtonController.SetSelectable))]
internal static class SetSelectablePatch
{
    private static void Postfix(DialogButtonController __instance, bool val)
    {
        try
        {
            Diag.Write($"DialogButtonController.SetSelectable({val}) em '{__instance.name}'");
        }
        catch (Exception e) { Diag.Write("SetSelectablePatch erro: " + e.Message); }
    }
}

// Inicio de cada balao: texto, oncreenTime, delayProgress e o delay da fala na fila.
[HarmonyLib.HarmonyPatch(typeof(SpeechBubbleController), nameof(SpeechBubbleController.Setup))]
internal static class BubbleSetupPatch
{
    private static void Postfix(SpeechBubbleController __instance)
    {
        try
        {
            Diag.Write($"SpeechBubbleController.Setup texto=\"{__instance.actualString}\" " +
                       $"oncreenTime={__instance.oncreenTime:F2} delayProgress={__instance.delayProgress:F2} " +
                       $"delay(queue)={__instance.speech?.delay:F2}");
        }
        catch (Exception e) { Diag.Write("BubbleSetupPatch erro: " + e.Message); }
    }
}

// Fim de cada balao: se o texto final foi aplicado, quanto foi revelado e o fade.
[HarmonyLib.HarmonyPatch(typeof(SpeechBubbleController), nameof(SpeechBubbleController.OnDestroy))]
internal static class BubbleDestroyPatch
{
    private static void Prefix(SpeechBubbleController __instance)
    {
        try
        {
            Diag.Write($"SpeechBubbleController.OnDestroy setFinalText={__instance.setFinalText} " +
                       $"stringReveal={__instance.stringReveal:F2} fade={__instance.fadeProgress:F2}");
        }
        catch (Exception e) { Diag.Write("BubbleDestroyPatch erro: " + e.Message); }
    }
}

// Liga/desliga do painel de dialogo.
[HarmonyLib.HarmonyPatch(typeof(InteractionController), nameof(InteractionController.SetDialog))]
internal static class SetDialogPatch
{
    /// <summary>
    /// Only the bool argument is logged, so this patch needs no instance and no try/catch.
    /// </summary>
    private static void Postfix(bool val)
    {
        Diag.Write($"InteractionController.SetDialog({val})");
    }
}

// Montagem das opcoes de resposta: mostra quantas opcoes e quantas ficaram selecionaveis.
[HarmonyLib.HarmonyPatch(typeof(InteractionController), nameof(InteractionController.RefreshDialogOptions))]
internal static class RefreshDialogOptionsPatch
{
    private static void Postfix(InteractionController __instance)
    {
        try
        {
            Diag.Write("InteractionController.RefreshDialogOptions -> " + DialogWatch.DescribeOptions(__instance));
        }
        catch (Exception e) { Diag.Write("RefreshDialogOptionsPatch erro: " + e.Message); }
    }
}

// Observador continuo durante o dialogo: registra mudancas no estado de fala/opcoes.
[HarmonyLib.HarmonyPatch(typeof(InteractionController), nameof(InteractionController.Update))]
internal static class DialogWatch
{
    private static string _last;

    /// <summary>
    /// Runs every frame; building a snapshot string is skipped entirely when diagnostics are off.
    /// </summary>
    private static void Postfix(InteractionController __instance)
    {
        if (!Diag.Enabled) return;
        try
        {
            // Resetting outside dialog makes the first snapshot of the next conversation always
            // log, even if it matches the last one.
            if (!__instance.dialogMode) { _last = null; return; }
            var s = Snapshot(__instance);
            // Only changed snapshots are written, keeping per-frame polling from flooding the log.
            if (s != _last)
            {
                Diag.Write("[watch] " + s);
                _last = s;
            }
        }
        catch (Exception e) { Diag.Write("DialogWatch erro: " + e.Message); }
    }

    private static string Snapshot(InteractionController ic)
    {
        // talkingTo may be null, so the null-conditional yields "sem speechController" instead of
        // throwing.
        var sc = ic.talkingTo?.speechController;
        string speech = "sem speechController";
        if (sc != null)
        {
            var queue = sc.speechQueue != null ? sc.speechQueue.Count : -1;
            string actorInfo = "sem actor";
            if (sc.actor != null)
            {
                actorInfo = $"isSpeaking={sc.actor.isSpeaking} inConversation={sc.actor.inConversation}";
            }
            speech = $"speechActive={sc.speechActive} fila={queue} bolha={sc.activeSpeechBubble != null} endAfterThisSpeech={sc.endAfterThisSpeech} {actorInfo}";
        }
        return $"{speech} | {DescribeOptions(ic)}";
    }

    internal static string DescribeOptions(InteractionController ic)
    {
        var options = ic.dialogOptions;
        if (options == null) return "opções=null";
        int selectable = 0;
        // Null entries are counted in the total but never as selectable.
        for (int i = 0; i < options.Count; i++)
        {
            var opt = options[i];
            if (opt != null && opt.selectable) selectable++;
        }
        return $"opções={options.Count} selecionáveis={selectable}";
    }
}
