/*
 * Empty Unity PropertyAttribute that only marks fields and holds no data or logic.
 */
using UnityEngine;

namespace Source.Core.Attributes
{
	public sealed class ReadOnlyAttribute : PropertyAttribute {}
}
