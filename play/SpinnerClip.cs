// Part of the daily reward wheel as the scene holds it: the wheel's animation clip. On the animator's "Stop" trigger
// the wheel slows down and lands on its reward, and the clip's last event calls SpinnerEventHandler.OnSpinFinish.
using UnityEngine;

namespace Play
{
    public class SpinnerClip : MonoBehaviour
    {
        public Animator _animator;
        public SpinnerEventHandler _events;
        public float _landingTime = 1f;

        float _landing = -1f;

        void Update()
        {
            if (_animator.GetBool("Stop"))
            {
                _animator.ResetTrigger("Stop");
                _landing = _landingTime;
            }
            if (_landing >= 0f && (_landing -= Time.deltaTime) < 0f) _events.OnSpinFinish();
        }
    }
}
