/*
 * During Unity's IK pass, while _ikActive is set, pins the left hand to EndEffector at full
 * position and rotation weight and hints the left elbow toward _poleVector. When inactive, it sets
 * the look-at weight and both left-hand IK weights to zero, handing the hand back to the
 * animation.
 */
using SBM;
using UnityEngine;

public class MenuIK : MonoBehaviour
{
    public Transform EndEffector
    {
        get;
        set;
    }

    [SerializeField]
    private Animator? _animator;
    [SerializeField]
    private Transform? _poleVector;
    [SerializeField]
    private bool _ikActive;


    private void OnAnimatorIK(int layerIndex)
    {
        if (_ikActive)
        {
            // Compares the plain reference, bypassing Unity's overloaded null comparison.
            if (!object.ReferenceEquals(EndEffector, null))
            {
                _animator!.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1f);
                _animator!.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1f);
                _animator!.SetIKPosition(AvatarIKGoal.LeftHand, EndEffector.position);
                _animator!.SetIKRotation(AvatarIKGoal.LeftHand, EndEffector.rotation);
                _animator!.SetIKHintPosition(AvatarIKHint.LeftElbow, _poleVector!.position);
                _animator!.SetIKHintPositionWeight(AvatarIKHint.LeftElbow, 1f);
            }
        }
        else
        {
            _animator!.SetLookAtWeight(0);
            _animator!.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0f);
            _animator!.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0f);
        }
    }
}
