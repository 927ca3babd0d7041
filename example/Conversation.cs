// O papel do jogo no exemplo: uma resposta de um NPC, quadro a quadro, pelos metodos do jogo
// (stubs/Game.cs) que os patches alteram.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FastDialogue.Example;

public sealed class Conversation
{
    public const float FrameSeconds = 0.05f;

    public readonly InteractionController Player = new() { name = "InteractionController" };
    public readonly SpeechController Npc = new() { name = "NPC" };
    private readonly List<string> _lines;
    private readonly float _start = Time.realtimeSinceStartup;
    private int _frame;

    public Conversation(IEnumerable<string> lines)
    {
        _lines = new List<string>(lines);
        Npc.actor = new Actor { name = "NPC", speechController = Npc };
        Player.talkingTo = Npc.actor;
    }

    // Toca a resposta do dialogo aberto ate fechado. presses: quadro -> tecla; onFrame recebe, a cada
    // quadro com balao, o tempo desde a abertura, a tecla do quadro e o balao depois do seu Update.
    public void Play(IReadOnlyDictionary<int, KeyCode> presses, Action<float, KeyCode, SpeechBubbleController> onFrame)
    {
        Player.SetDialog(true);
        ShowOptions();
        Tick(presses);
        Player.RefreshDialogOptions(new List<DialogButtonController>()); // o jogador escolhe uma opcao
        foreach (var line in _lines) Npc.speechQueue.Add(new Speech { text = line });
        Npc.SetSpeechActive(true);
        SpeechBubbleController bubble = null;
        while (true)
        {
            if (bubble == null)
            {
                if (Npc.speechQueue.Count == 0) break;
                bubble = new SpeechBubbleController { name = "SpeechBubble" };
                bubble.Setup(Npc.speechQueue[0], Npc);
                Npc.speechQueue.RemoveAt(0);
            }
            bubble.Update();
            onFrame(Time.realtimeSinceStartup - _start, Input.keyDownThisFrame, bubble);
            if (bubble.oncreenTime <= 0) { bubble.OnDestroy(); bubble = null; }
            Tick(presses);
        }
        Npc.SetSpeechActive(false);
        ShowOptions();
        Tick(presses);
        Player.SetDialog(false);
        Tick(presses);
    }

    private void ShowOptions()
    {
        var options = new List<DialogButtonController> { new() { name = "Obrigado." }, new() { name = "Até logo." } };
        foreach (var option in options) option.SetSelectable(true);
        Player.RefreshDialogOptions(options);
    }

    // Um quadro do jogo: o tempo anda, a tecla do quadro desce e roda o Update do InteractionController.
    private void Tick(IReadOnlyDictionary<int, KeyCode> presses)
    {
        Time.realtimeSinceStartup = _start + _frame * FrameSeconds;
        Input.keyDownThisFrame = presses.GetValueOrDefault(_frame, KeyCode.None);
        Player.Update();
        _frame++;
    }
}
