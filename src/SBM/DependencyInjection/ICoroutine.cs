using System.Collections;
using UnityEngine;

namespace SBM.DependencyInjection
{
    /// <summary>
    /// Runs coroutines for objects that are not behaviours.
    /// </summary>
    public interface ICoroutine
    {
        Coroutine StartCoroutine(IEnumerator routine);

        SBMCoroutine SBMStartCoroutine(IEnumerator routine);
    }
}
