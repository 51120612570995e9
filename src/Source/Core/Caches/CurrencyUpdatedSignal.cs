/*
 * Empty signal that PlayerCache fires after gold or paragon amounts change.
 */
using Source.Core.WebServices.Data;
using SBM.DependencyInjection.Signals;

namespace Source.Core.Caches
{
	public class CurrencyUpdatedSignal : Signal
	{
	}
}
