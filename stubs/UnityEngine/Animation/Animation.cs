// Stand-in for Unity's legacy Animation and AnimationEvent (UnityEngine): Play only records that it plays; nothing moves.
namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public int intParameter { get; set; }
        public float floatParameter { get; set; }
        public string stringParameter { get; set; } = "";
        public Object objectReferenceParameter { get; set; }
    }

    public sealed class Animation : Behaviour
    {
        bool playing;

        public bool isPlaying { get { return playing && isActiveAndEnabled; } }

        public bool Play() { playing = true; return true; }
        public bool Play(string animation) { playing = true; return true; }
    }
}
