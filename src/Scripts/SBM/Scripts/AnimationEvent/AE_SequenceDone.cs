/*
 * An animation event sets a flag, and the next Update raises SequenceDone and clears the flag.
 * Several events within one frame therefore fire once.
 */
using UnityEngine;

public class AE_SequenceDone : MonoBehaviour
{

    public bool sequenceOver;
    public delegate void SequenceDoneHandler();
    public event SequenceDoneHandler SequenceDone;

    void Update()
    {
        if (sequenceOver)
        {
            if (SequenceDone != null)
            {
                SequenceDone();
            }
            sequenceOver = false;
        }
    }

    public void SequenceOver(AnimationEvent args)
    {
        sequenceOver = true;
    }
}
