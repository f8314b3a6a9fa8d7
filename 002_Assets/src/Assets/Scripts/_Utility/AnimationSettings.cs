/*
 * Maps animation names to a base animation velocity set in the Inspector.
 */
using UnityEngine;

public class AnimationSettings : MonoBehaviour
{
    [System.Serializable]
    public class Anim
    {
        public string animName;
        public float baseAnimationVelocity;
    }

    [SerializeField]
    private Anim[] animations;

    public bool GetBaseAnimationVelocity(string animName, out float baseAnimVel)
    {
        // This is a linear search, and the first entry with a matching name wins, so later
        // duplicates are never read. With no match the out value is 0 and the method returns
        // false.
        int count = animations.Length;
        for(int i=0;i< count; ++i)
        {
            var a = animations[i];
            if(a.animName == animName)
            {
                baseAnimVel = a.baseAnimationVelocity;
                return true;
            }
        }
        baseAnimVel = 0;
        return false;
    }
}
