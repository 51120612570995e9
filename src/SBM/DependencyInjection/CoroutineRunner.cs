using System.Collections;
using UnityEngine;

namespace SBM.DependencyInjection
{
    /// <summary>
    /// The hidden behaviour that runs coroutines for <see cref="ICoroutine"/> users; the project container
    /// creates it on its own object.
    /// </summary>
    public sealed class CoroutineRunner : MonoBehaviour, ICoroutine
    {
        public SBMCoroutine SBMStartCoroutine(IEnumerator routine)
        {
            return new SBMCoroutine(this, routine);
        }
    }
}
