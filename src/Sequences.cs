using DG.Tweening;
using UnityEngine;

public class Sequences : MonoBehaviour
{
    public Transform target;
    
    void Start()
    {
        // The order matters: Duration() is read after the two appends, so it returns 2 seconds
        // here.
        var seq = DOTween.Sequence();                      // Create a sequence
            seq.Append(target.DOMoveY(2f, 1)  );     // Add a movement tween at the end
            seq.Join(target.DORotate(new Vector3(0, 135, 0), 1));    // Also add a rotation tween together with the previous one
            seq.Append(target.DOScaleY(0.2f, 1));      // Add a scale tween after the previous ones
            // Inserted at time 0 with the full duration, so the X move spans both appended steps.
            seq.Insert(0, target.DOMoveX(4, seq.Duration())
                .SetRelative(true));  // Insert a tween at the beginning that lasts as long as the whole sequence
            // A yoyo of 4 loops plays forward, back, forward, back, and ends at the starting
            // state.
            seq.SetLoops(4, LoopType.Yoyo);              // Set the whole sequence to yoyo 4 times
    }
}
