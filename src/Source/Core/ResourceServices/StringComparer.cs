using System.Collections.Generic;
using UnityEngine;

namespace Source.Core.ResourceServices
{
	//This comparison class is used to map asset names that contain the same name between two different bundle to prevent
	//namespace collisions and contamination
	public sealed class StringComparer : IEqualityComparer<string>
	{
		public StringComparer() : base() { }
		
		/// <summary>
		/// Ordinal, case-sensitive match. A null x throws NullReferenceException.
		/// </summary>
		public bool Equals(string x, string y)
		{
			return x.Equals(y);
		}

		/// <summary>
		/// Must agree with Equals: equal strings give equal hashes.
		/// </summary>
		public int GetHashCode(string obj)
		{
			return obj.GetHashCode();
		}
	}
}
