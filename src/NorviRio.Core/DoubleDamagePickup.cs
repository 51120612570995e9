/*
 * A pooled pickup that grants double damage to a character that lacks it, sending the pickup's
 * Duration in a DoubleDamageMessage.
 */
using Source.Core.WebServices.Data;
using Neon.Core.IO;
using Neon.Core.Utils;

namespace NorviRio.Core
{
    public class DoubleDamagePickup : PickupBase
    {
        public DoubleDamagePickup()
        {
            _pickupType = SpawnItemType.DoubleDamage;
        }

        public override CloneType CloneEntity<CloneType>()
        {
            var output = base.CloneEntity<DoubleDamagePickup>();
            output.Duration = Duration;
            return output as CloneType;
        }

        public override void Release()
        {
            ObjectPool<DoubleDamagePickup>.Return(this);
        }

        public override void OnPickedUp(IPlayableEntity pawn)
        {
            base.OnPickedUp(pawn);

            // With no source anchor, the duration becomes the time left before despawn. With
            // DespawnTime 130 at network time 120, the pawn gets 10 seconds.
            if (SourceAnchor == null)
            {
                //this is dropped inventory version
                this.Duration = (float)(DespawnTime - Engine.NetworkTime);
            }

            pawn.SendMessage(new DoubleDamageMessage { Duration = Duration });
        }

        public override bool CanPickUp(IPlayableEntity pawn)
        {
            if (pawn is CharacterEntity cEntity)
            {
                // Pawns that are not characters can never take it.
                return (cEntity.DoubleDamageEnabled == false);
            }

            return false;
        }

    }
}
