/*
 * Animation-event handlers that set a trigger or a bool on one of several animators. The event's
 * intParameter picks the animator and its stringParameter names the parameter.
 */
using UnityEngine;

public class AE_PlayAnimation : MonoBehaviour 
{
    [SerializeField]
    private Animator[] _animator;

    public Animator[] Animator => _animator;

    public void SetTrigger(AnimationEvent args)
    {
        // Indices past the end, unassigned entries and destroyed animators are skipped.
        if(args.intParameter < _animator.Length && _animator[args.intParameter])
        {
            _animator[args.intParameter].SetTrigger(args.stringParameter);
        }
    }

    public void SetBool(AnimationEvent args)
    {
        if(args.intParameter < _animator.Length && _animator[args.intParameter])
        {
            // floatParameter 0 sets the bool false and any other value sets it true. Inactive or
            // disabled animators are left unchanged.
            if(args.floatParameter == 0)
            {
                if (_animator[args.intParameter].isActiveAndEnabled)
                {
                    _animator[args.intParameter].SetBool(args.stringParameter, false);
                }
            }
            else if (_animator[args.intParameter].isActiveAndEnabled)
            {
                _animator[args.intParameter].SetBool(args.stringParameter, true);
            }
        }
    }
}
