/*
 * A small value type that pairs a bone offset with a parent transform.
 */
using UnityEngine;

namespace Source.Game.Util
{
	public struct ParentInfo
	{
		public int _boneOffset;

		public Transform _parentTransform;

		public ParentInfo (int boneOffset, Transform parent)
		{
			_boneOffset = boneOffset;
			_parentTransform = parent;
		}
	}
}
