// Stand-in do jogo: nao e o jogo. So os campos que os patches leem e os metodos que eles
// alteram, cada um fazendo so a parte do jogo em que os patches se apoiam. NoInlining: os
// wrappers do interop nunca sao inlined, e um metodo inlined nao pode ser patcheado.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

// Quem fala com o jogador (talkingTo) e quem fala no balao (actor).
public class Actor : Object
{
    public SpeechController speechController;
    public bool isSpeaking;
    public bool inConversation;
}

// Uma fala na fila do SpeechController.
public class Speech
{
    public string text;
    public float delay;
}

public class InteractionController : Object
{
    public bool dialogMode;
    public Actor talkingTo;
    public List<DialogButtonController> dialogOptions = new();

    // A entrada e a camera do jogo nao sao simuladas; os patches leem o estado acima.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetDialog(bool val) => dialogMode = val;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshDialogOptions(List<DialogButtonController> options) => dialogOptions = options;
}

public class DialogButtonController : Object
{
    public bool selectable;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSelectable(bool val) => selectable = val;
}

public class SpeechController : Object
{
    public List<Speech> speechQueue = new();
    public bool speechActive;
    public float speechDelay;
    public bool endAfterThisSpeech;
    public SpeechBubbleController activeSpeechBubble;
    public Actor actor;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSpeechActive(bool val) => speechActive = val;
}

public class SpeechBubbleController : Object
{
    public const float CharsPerSecond = 40f;
    public const float OnscreenSeconds = 1.5f;

    public SpeechController speechController;
    public Speech speech;
    public string actualString;
    public float stringReveal;
    public float oncreenTime;
    public float delayProgress;
    public float fadeProgress;
    public bool setFinalText;
    private float _lastUpdate;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Speech newSpeech, SpeechController controller)
    {
        speech = newSpeech;
        speechController = controller;
        actualString = newSpeech.text;
        oncreenTime = OnscreenSeconds;
        controller.activeSpeechBubble = this;
        _lastUpdate = Time.realtimeSinceStartup;
    }

    // Revela o texto (stringReveal cresce a cada quadro) e, com tudo na tela, desconta oncreenTime.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        float dt = Time.realtimeSinceStartup - _lastUpdate;
        _lastUpdate = Time.realtimeSinceStartup;
        if (stringReveal < actualString.Length)
            stringReveal = System.Math.Min(actualString.Length, stringReveal + CharsPerSecond * dt);
        else
        {
            setFinalText = true;
            oncreenTime -= dt;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy()
    {
        if (speechController.activeSpeechBubble == this) speechController.activeSpeechBubble = null;
    }
}
