using DG.Tweening;
using UnityEngine;

public class Basics : MonoBehaviour
{
    public Transform cubeA;
    public Transform cubeB;

    /// <summary>
    /// Both tweens are relative and loop forever, so each cube bounces between its scene position
    /// and that position plus (-2, 2, 0).
    /// </summary>
    void Start()
    {
        // As a start, let's just make two Tweens that simply move two objects,
        // independently from one another

        // Start by setting some general options: safeMode is ON.
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly); // DOTween initializes itself as soon as it's called for the first time, but doing it manually allows you to specify some options

        // This is the most common type of tween, and allows us to tween a single
        // value on one of our target's properties (Vector3/float/int/Color)
        cubeA.DOMove(new Vector3(-2f, 2f, 0), 1f)
            .SetRelative(true)
            .SetLoops(-1, LoopType.Yoyo); // This tween will yoyo back and forth indefinitely

        // DOTween.To(Getter getter, Setter setter, float endValue, float duration) instantiates a 
        // tween without specifying the property it will affect (like DOMove does).
        //
        // Also, instead of using a direct getter and setter we can use lambdas instead:
        DOTween.To(() => cubeB.position, x => cubeB.position = x, new Vector3(-2f, 2f, 0), 1f)
            .SetRelative(true)
            .SetLoops(-1, LoopType.Yoyo);
    }
}
