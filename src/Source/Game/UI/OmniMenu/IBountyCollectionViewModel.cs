/*
 * Bounty slot view model: exposes paragon and an actionable flag, reads slots by ID, and starts
 * unlock or collect calls that report through UnlockBountyResponse handlers, while
 * SetBountyOpenContext returns a bool.
 */
using Source.Core.WebServices;
using Source.Core.WebServices.Data;
using Source.Core.WebServices.Payloads.Server;
using Source.Core.WebServices.Responses.User;

namespace Source.Game.UI.OmniMenu
{
	public interface IBountyCollectionViewModel
	{
		int PlayerParagon { get; }
		bool IsActionable { get; }

		BountySlot GetBountySlot( int slotID );

		void UnlockBounty( int slotID, ResponseHandler<UnlockBountyResponse> onUnlockBountyComplete );
		void CollectBounty( int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyComplete );
		void CollectBountyWithCurrency( int slotID, ResponseHandler<UnlockBountyResponse> onCollectBountyWithCurrencyComplete );
		bool SetBountyOpenContext( int slotID, InventoryUpdate[] updates );
	}
}
