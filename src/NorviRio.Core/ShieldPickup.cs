/*
 * Accepts only shieldable pawns whose shields are not full, and on pickup sends the pawn a
 * fill-shields message with an amount of 100.
 */
using Neon.Core.Utils;

namespace NorviRio.Core
{
    public class ShieldPickup : PickupBase
    {
        public ShieldPickup()
        {
            _pickupType = SpawnItemType.Shields;
        }

        public override CloneType CloneEntity<CloneType>()
        {
            // Clones as the concrete ShieldPickup type; the as-cast then yields null if CloneType
            // is not compatible.
            return base.CloneEntity<ShieldPickup>() as CloneType;
        }

        public override void Release()
        {
            ObjectPool<ShieldPickup>.Return(this);
        }

        public override void OnPickedUp(IPlayableEntity pawn)
        {
            base.OnPickedUp(pawn);
            (pawn as ILogicalEntity).SendMessage(new FillShieldsMessage() { Amount = 100 });
        }

        public override bool CanPickUp(IPlayableEntity pawn)
        {
            // Rejecting pawns that are not IShieldable here keeps the cast below non-null.
            if (!(pawn is IShieldable))
                return false;

            return !(pawn as IShieldable).IsFullShields;
        }
    }
}
