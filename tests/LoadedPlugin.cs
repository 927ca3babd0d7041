using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FastDialogue.Example;
using HarmonyLib;
using UnityEngine;
using Xunit;

// Os patches do Harmony e os estaticos do plug-in valem para o processo todo: um teste por vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FastDialogue.Tests;

public record Frame(float T, KeyCode Key, SpeechBubbleController Bubble, float Reveal, float Onscreen);

// Carrega o plug-in como o BepInEx, numa pasta com o .cfg dado, guardando o que ele escreve no
// console; no fim tira os patches, para o proximo caso carregar com outras configuracoes.
public sealed class LoadedPlugin : IDisposable
{
    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _output = new();
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    public LoadedPlugin(string cfg)
    {
        Directory.CreateDirectory(Path.Combine(_dir, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(_dir, "BepInEx", "config", "com.pellelor.fastdialogue.cfg"), cfg);
        Directory.SetCurrentDirectory(_dir);
        // O relogio do jogo so anda: cada caso comeca bem depois do anterior.
        Time.realtimeSinceStartup += 10;
        Console.SetOut(_output);
        new Plugin().Load();
    }

    public string Output => _output.ToString();

    public string[] Lines(string part) => Output.Split('\n').Where(l => l.Contains(part)).ToArray();

    // Uma resposta do NPC como no exemplo; presses: quadro (de 0.05 s) -> tecla.
    public static List<Frame> Play(Dictionary<int, KeyCode> presses, params string[] lines)
    {
        var frames = new List<Frame>();
        new Conversation(lines).Play(presses, (t, key, b) => frames.Add(new Frame(t, key, b, b.stringReveal, b.oncreenTime)));
        return frames;
    }

    public void Dispose()
    {
        new InteractionController().Update(); // fora do dialogo: o skip de um caso nao passa ao proximo
        new Harmony("com.pellelor.fastdialogue").UnpatchAll("com.pellelor.fastdialogue");
        Console.SetOut(_console);
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(_dir, true);
    }
}
