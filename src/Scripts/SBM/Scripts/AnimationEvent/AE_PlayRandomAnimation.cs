/*
 * On entering a state, with probability _threshold sets the float parameter to a random whole
 * number from 1 to _animCount. Otherwise it sets the parameter to 0.
 */
using UnityEngine;

public class AE_PlayRandomAnimation : StateMachineBehaviour
{
    [SerializeField]
    private string _parameter;

    [SerializeField]
    private int _animCount;

    [SerializeField]
    private float _threshold;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        float randomCount = UnityEngine.Random.Range(0f, 1f);

        if (randomCount <= _threshold)
        {
            // Integer Range excludes its maximum, so _animCount 3 yields 0–2, then 1–3.
            int count = UnityEngine.Random.Range(0, _animCount) + 1;
            animator.SetFloat(_parameter, count);
        }
        else
        {
            animator.SetFloat(_parameter, 0);
        }
    }
}
