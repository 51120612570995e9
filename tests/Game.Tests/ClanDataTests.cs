/*
 * Deserializes a clan from backend-style JSON and checks the fields it maps and the type's display
 * name. It also checks who may invite or request to join, and that changing a clone leaves the
 * original unchanged.
 */
using Newtonsoft.Json;
using Source.Core.WebServices.Data;
using Xunit;

namespace Game.Tests
{
    public class ClanDataTests
    {
        [Fact]
        public void ClanFromBackendJsonDecidesWhoMayInviteAndJoin()
        {
            ClanData clan = JsonConvert.DeserializeObject<ClanData>(
                "{\"clan_id\":7,\"name\":\"Wolves\",\"owner_id\":42,\"type\":2,\"member_amount\":5}");

            Assert.Equal(7, clan.ClanID);
            Assert.Equal(ClanType.InviteOnly, clan.ClanType);
            Assert.Equal("Invite-Only", clan.ClanType.GetName());
            // Only the owner_id, 42, may invite; user 43 may not.
            Assert.True(clan.CanInviteUsers(42));
            Assert.False(clan.CanInviteUsers(43));
            Assert.True(clan.CanRequestJoin(43));

            ClanData closed = clan.Clone();
            closed.ClanType = ClanType.Closed;
            Assert.False(closed.CanRequestJoin(43));
            // The original stays InviteOnly after the clone's type changes, so Clone returns a
            // separate copy.
            Assert.Equal(ClanType.InviteOnly, clan.ClanType);
        }
    }
}
