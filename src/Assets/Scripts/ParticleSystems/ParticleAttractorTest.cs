/*
 * Calls Explode(20) on the assigned ParticleAttractor on each frame that Space is pressed down.
 */
using UnityEngine;

public class ParticleAttractorTest : MonoBehaviour
{
    public ParticleAttractor _attractor;

    void Start()
    {
        
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            _attractor.Explode(20);
        }
    }
}
