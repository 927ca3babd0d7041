// O host do exemplo: faz o papel do carregador do BepInEx (cria o Plugin e chama Load) e do jogo
// (Conversation). Uso: dotnet run --project example -- [--press SEGUNDOS:TECLA]... FALA...
using System;
using System.Collections.Generic;
using System.Globalization;
using FastDialogue;
using FastDialogue.Example;
using UnityEngine;

var presses = new Dictionary<int, KeyCode>();
var lines = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    if (args[i] != "--press" || i + 1 == args.Length) { lines.Add(args[i]); continue; }
    var parts = args[++i].Split(':');
    float seconds = float.Parse(parts[0], CultureInfo.InvariantCulture);
    presses[(int)MathF.Round(seconds / Conversation.FrameSeconds)] = Enum.Parse<KeyCode>(parts[1], true);
}

new Plugin().Load();

// Imprime os quadros em que algo muda: tecla apertada, texto mostrado ou fim do balao.
string shown = null;
new Conversation(lines).Play(presses, (t, key, bubble) =>
{
    var text = bubble.actualString[..(int)bubble.stringReveal];
    bool ends = bubble.oncreenTime <= 0;
    if (key == KeyCode.None && text == shown && !ends) return;
    shown = text;
    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "t={0:F2} {1,-6} \"{2}\" tela={3:F2}s{4}",
        t, key == KeyCode.None ? "" : key.ToString(), text, Math.Max(0, bubble.oncreenTime), ends ? " (fim)" : ""));
});
