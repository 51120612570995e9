using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
	/// <summary>
	/// A player's progress this round on one of their directives.
	/// </summary>
	public struct RoundDirectiveProgress
	{
		public int DirectiveID;
		public int RequirementID;
		public DirectiveArchetype Archetype;
		public DirectiveSubtype Subtype;
		/// <summary>
		/// Amount gained this round toward the requirement named by RequirementID.
		/// </summary>
		public int Progress;
	}
}
