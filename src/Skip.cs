using HarmonyLib;
using UnityEngine;

namespace FastDialogue;

internal static class Skip
{
    // Ponteiro nativo (Il2CppObjectBase.Pointer) do SpeechController cuja
    // fala atual deve ser pulada. IntPtr.Zero = skip desligado.
    internal static nint Target = System.IntPtr.Zero;

    internal static void Clear(string reason)
    {
        // Early return keeps the log from repeating "desligado" every frame while no skip is
        // active.
        if (Target == System.IntPtr.Zero) return;
        Target = System.IntPtr.Zero;
        Diag.Write($"[skip] desligado ({reason})");
    }

    // O controller e o alvo do skip (mesmo ponteiro nativo guardado em Target)?
    internal static bool IsTarget(SpeechController sc)
    {
        return Target != System.IntPtr.Zero && sc != null && sc.Pointer == Target;
    }

    // Tecla de skip: padrao = botao esquerdo do mouse (KeyCode = 323).
    internal static KeyCode Key = KeyCode.Mouse0;
    // true = um clique pula a resposta inteira (todas as falas na fila).
    // false = um clique por fala.
    internal static bool WholeAnswer = false;
    // Quanto tempo o texto completo fica visivel depois do clique antes de sumir.
    internal static float MinVisibleSeconds = 0.3f;
}

// Detecta o clique de pular (Skip.Key) durante o dialogo, quando ha um
// speechController com fala ativa ou na fila. O clique so vale se houver um
// balao ativo e se nenhuma opcao de dialogo esteve visivel nos ultimos
// IgnoreAfterOptionsSeconds (evita pular a fala que aparece logo apos escolher
// uma opcao).
[HarmonyLib.HarmonyPatch(typeof(InteractionController), nameof(InteractionController.Update))]
internal static class SkipInputPatch
{
    private const float IgnoreAfterOptionsSeconds = 0.15f;
    private static float _optionsLastSeen;

    private static void Postfix(InteractionController __instance)
    {
        try
        {
            var options = __instance.dialogOptions;
            // Recorded before the dialogMode check so the timestamp stays current even on frames
            // that leave early.
            if (options != null && options.Count > 0) _optionsLastSeen = Time.realtimeSinceStartup;

            // Leaving dialog always drops the target, so a skip never carries into the next
            // conversation.
            if (!__instance.dialogMode) { Skip.Clear("saiu do diálogo"); return; }
            var sc = __instance.talkingTo?.speechController;
            if (sc == null) return;

            // A null queue counts as empty here, unlike the -1 used in the diagnostics.
            var queue = sc.speechQueue != null ? sc.speechQueue.Count : 0;
            // No active speech and nothing queued means the answer is over; clearing here also
            // ends whole-answer mode.
            if (!sc.speechActive && queue <= 0) { Skip.Clear("fala terminou"); return; }

            if (Skip.Target == System.IntPtr.Zero && Input.GetKeyDown(Skip.Key))
            {
                bool hasBubble = sc.activeSpeechBubble != null;
                // Example: options last seen at t=10.00, click at t=10.10 gives 0.10, not above
                // 0.15, so the click is ignored.
                bool optionsSettled = Time.realtimeSinceStartup - _optionsLastSeen > IgnoreAfterOptionsSeconds;
                if (!hasBubble || !optionsSettled)
                {
                    Diag.Write($"[skip] clique ignorado (bolha={hasBubble} opçõesSumiram={optionsSettled})");
                    return;
                }
                // Storing the pointer, not the wrapper, lets the bubble patches compare by native
                // identity.
                Skip.Target = sc.Pointer;
                Diag.Write($"[skip] clique: pulando fala de '{sc.name}' (fila={queue})");
            }
        }
        catch (System.Exception e) { Diag.Write("SkipInputPatch erro: " + e.Message); }
    }
}

// Mantem o balao alvo visivel: corta o tempo do typewriter e segura so o minimo
// antes de sumir (so quando ha fala atual no controller alvo).
[HarmonyLib.HarmonyPatch(typeof(SpeechBubbleController), nameof(SpeechBubbleController.Update))]
internal static class SkipBubblePatch
{
    private static void Prefix(SpeechBubbleController __instance)
    {
        try
        {
            // Prefix so the values below are in place before the game's Update reads them this
            // frame.
            if (!Skip.IsTarget(__instance.speechController)) return;
            var actual = __instance.actualString;
            int full = actual != null ? actual.Length : 0;
            // Raised to the full length only, never lowered, so text already shown is not cut
            // back.
            if (__instance.stringReveal < full) __instance.stringReveal = full;
            // Only shortens the remaining time; a bubble already below the minimum keeps its own,
            // shorter value.
            if (__instance.oncreenTime > Skip.MinVisibleSeconds) __instance.oncreenTime = Skip.MinVisibleSeconds;
        }
        catch (System.Exception e) { Diag.Write("SkipBubblePatch erro: " + e.Message); }
    }
}

// Fim do balao atual do controller-alvo apaga o alvo (modo um clique por
// fala), a menos que SkipWholeAnswer esteja ligado.
[HarmonyLib.HarmonyPatch(typeof(SpeechBubbleController), nameof(SpeechBubbleController.OnDestroy))]
internal static class SkipBubbleDestroyPatch
{
    private static void Prefix(SpeechBubbleController __instance)
    {
        try
        {
            // With WholeAnswer on, the target survives bubble ends and is cleared only by the
            // speech-ended or left-dialog checks in SkipInputPatch.
            if (!Skip.WholeAnswer && Skip.IsTarget(__instance.speechController))
                Skip.Clear("balão pulado terminou");
        }
        catch (System.Exception e) { Diag.Write("SkipBubbleDestroyPatch erro: " + e.Message); }
    }
}

// Patch de diagnostico sobre o Update do balao.
[HarmonyLib.HarmonyPatch(typeof(SpeechBubbleController), nameof(SpeechBubbleController.Update))]
internal static class BubbleTracePatch
{
    private const float IntervalSeconds = 0.5f;
    private static float _next;

    // Update roda todo quadro: escreve no maximo uma linha a cada IntervalSeconds.
    private static void Postfix(SpeechBubbleController __instance)
    {
        try
        {
            var now = Time.realtimeSinceStartup;
            if (now < _next) return;
            _next = now + IntervalSeconds;
            var actual = __instance.actualString;
            Diag.Write($"SpeechBubbleController.Update stringReveal={__instance.stringReveal:F2}/{(actual != null ? actual.Length : 0)} " +
                       $"oncreenTime={__instance.oncreenTime:F2} fade={__instance.fadeProgress:F2}");
        }
        catch (System.Exception e) { Diag.Write("BubbleTracePatch erro: " + e.Message); }
    }
}
