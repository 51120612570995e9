/*
 * SetExpanded takes one bool for the bar's expanded state.
 */
namespace Source.Game.UI.RoundStateBar
{
	public interface IRoundStateBarView
	{
		void SetExpanded(bool expanded);
	}
}
