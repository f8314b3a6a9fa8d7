/*
 * Declares two emote ID sets, each numbered from zero in declaration order.
 */
using UnityEngine;

public enum EmoteIDs
{
    SayingHi,
    Happy,
    FeelingGreat1,
    FeelingGreat2,
    JumpingHigh,
    JumpingLow,
    Dancing,
    Giving,
    Taking,
    DancingBop,
    DancingHop,
    DancingPop,
    Drum,

    /// <summary>
    /// Pinned to 9999, far above the thirteen members numbered 0 to 12.
    /// </summary>
    Undefined = 9999
}
public enum MCEmoteIDs
{
    Sleepy,
    Night,
    No,
    Quiet,
    Pain,
    Yes,
    Sick,
    Shy,
    Noisy,
    Please,
    Good,
    ThankYou,
    Hi,
    Bad,
    Afraid,
    Angry,
    Birthday,
    Bye,
    MyNameIs,
    ILikeYou,
    Hungry,
    Haha,
    HowAreYou,
    Cool,
    Fun,
    Friend,
    FollowMe,
    Yummy,
    Morning,
    Sad,
    IDidIt,
    Happy,

    /// <summary>
    /// Takes the next value, 32, after the members numbered 0 to 31.
    /// </summary>
    Undefined
}
