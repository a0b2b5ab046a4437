/*
 * ScriptableObject asset holding one curve, by default a straight ramp from (0,0) to (1,1).
 */
using UnityEngine;
public class DSAnimationCurve : ScriptableObject {
    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(1, 1, 1, 0));
}
