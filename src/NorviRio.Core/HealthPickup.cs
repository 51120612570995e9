/*
 * A pooled pickup that sends a FillHealthMessage with amount 100 to the pawn that takes it.
 */
using Source.Core.WebServices.Data;
using Neon.Core.Entities;
using Neon.Core.Utils;

namespace NorviRio.Core
{
    public class HealthPickup : PickupBase
    {
        public HealthPickup()
        {
            _pickupType = SpawnItemType.Health;
        }

        public override CloneType CloneEntity<CloneType>()
        {
            return base.CloneEntity<HealthPickup>() as CloneType;
        }

        public override void Release()
        {
            ObjectPool<HealthPickup>.Return(this);
        }

        public override void OnPickedUp(IPlayableEntity pawn)
        {
            base.OnPickedUp(pawn);
            pawn.SendMessage(new FillHealthMessage { Amount = 100 });
        }

        public override bool CanPickUp(IPlayableEntity pawn)
        {
            // Only damageable pawns below full health may take it, so a full-health pawn leaves it
            // in place.
            if (!(pawn is IDamageable))
            {
                return false;
            }

            return !(pawn as IDamageable).IsFullHealth;
        }
    }
}
