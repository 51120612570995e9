/*
 * A pooled pickup that makes a character invisible for the pickup's Duration, sent in an
 * InvisibilityMessage. Cloning copies Duration, so copies last just as long.
 */
using Source.Core.WebServices.Data;
using Neon.Core.IO;
using Neon.Core.Utils;

namespace NorviRio.Core
{
    public class InvisibilityPickup : PickupBase
    {
        public InvisibilityPickup()
        {
            _pickupType = SpawnItemType.Invisibility;
        }

        public override CloneType CloneEntity<CloneType>()
        {
            var output = base.CloneEntity<InvisibilityPickup>();
            output.Duration = Duration;
            return output as CloneType;
        }

        public override void Release()
        {
            ObjectPool<InvisibilityPickup>.Return(this);
        }

        public override void OnPickedUp(IPlayableEntity pawn)
        {
            base.OnPickedUp(pawn);

            pawn.SendMessage(new InvisibilityMessage { Duration = Duration });
        }

        public override bool CanPickUp(IPlayableEntity pawn)
        {
            // Only characters can take it, and not while they are already invisible.
            if (pawn is CharacterEntity cEntity)
            {
                return (cEntity.IsInvisible == false);
            }

            return false;
        }

    }
}
