// Stand-in for New UI Widgets' Progressbar: a value up to Max that can be animated step by step on the frame clock.
using System.Collections;
using UnityEngine;

namespace UIWidgets
{
    public class Progressbar : MonoBehaviour
    {
        public int Max = 100;

        /// <summary>
        /// Seconds per step of the animation.
        /// </summary>
        public float Speed = 0.02f;

        public int Value { get; set; }

        public bool IsAnimationRun { get; private set; }

        public void Animate(int targetValue)
        {
            StopAllCoroutines();
            IsAnimationRun = true;
            StartCoroutine(Animation(Mathf.Clamp(targetValue, 0, Max)));
        }

        private IEnumerator Animation(int target)
        {
            while (Value != target)
            {
                yield return new WaitForSeconds(Speed);
                Value += target > Value ? 1 : -1;
            }
            IsAnimationRun = false;
        }
    }
}
