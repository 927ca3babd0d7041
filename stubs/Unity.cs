// Stand-in do Unity e do Il2CppInterop: nao e o Unity. So os membros que src/ usa; o tempo e a
// tecla apertada no quadro sao postos pelo host (example/ ou os testes), no papel do motor.
using System;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long _nextPointer = 0x1000;

        // Ponteiro nativo do objeto: um por objeto, como no IL2CPP.
        public IntPtr Pointer { get; } = (IntPtr)Interlocked.Add(ref _nextPointer, 0x10);
    }
}

namespace UnityEngine
{
    public class Object : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        public string name { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32,
        E = 101,
        F = 102,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
    }

    public static class Input
    {
        // Tecla que o host diz ter descido neste quadro (None = nenhuma).
        public static KeyCode keyDownThisFrame = KeyCode.None;

        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == keyDownThisFrame;
    }

    public static class Time
    {
        public static float realtimeSinceStartup { get; set; }
    }
}
