/*
 * A pooled pickup that sends a FillPerkChargeMessage with amount 25 to the pawn that takes it.
 */
using Source.Core.WebServices.Data;
using Neon.Core.Entities;
using Neon.Core.IO;
using Neon.Core.Utils;

namespace NorviRio.Core
{
    public class PerkChargePickup : PickupBase
    {
        public PerkChargePickup()
        {
            _pickupType = SpawnItemType.PerkCharge;
        }

        public override CloneType CloneEntity<CloneType>()
        {
            return base.CloneEntity<PerkChargePickup>() as CloneType;
        }

        public override void Release()
        {
            ObjectPool<PerkChargePickup>.Return(this);
        }

        public override void OnPickedUp(IPlayableEntity pawn)
        {
            base.OnPickedUp(pawn);

            pawn.SendMessage(new FillPerkChargeMessage { Amount = 25 });
        }

        public override bool CanPickUp(IPlayableEntity pawn)
        {
            // canPickUp is always true, so the pickup is allowed only for perk chargers whose
            // CanChargePerk is true; all other pawns are refused.
            bool canPickUp = true;
            if (!(pawn is IPerkCharger))
                return false;

            return (pawn as IPerkCharger).CanChargePerk == canPickUp;
        }
    }
}
