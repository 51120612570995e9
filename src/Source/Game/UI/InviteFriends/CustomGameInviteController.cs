/*
 * Once a room is joined, sends one game invite covering every friend ID stored in the shared
 * custom-game context, then announces each ID on the friend-invited signal. Initialize subscribes
 * to the post-join signal and Dispose unsubscribes; both do nothing if that signal was not
 * injected. The context's Invited flag is cleared on each join and set again only when the invite
 * response reports success. A friend list built later reads that flag to mark those friends as
 * invited.
 */
using SBM.DependencyInjection;
using Source.Core.ZalbenexClientService;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses;

namespace Source.Game.UI.InviteFriends
{
    public sealed class CustomGameInviteController : IInitialize, System.IDisposable
    {
        [Inject]
        private PostJoinRoomSignal PostJoinRoomSignal { get; set; }
        [Inject]
        private CustomGameContext CustomGameContext { get; set; }
        [Inject]
        private IClientAPIService APIService { get; set; }
        [Inject]
        private IZalbenexClientService ClientService { get; set; }
        [Inject]
        private FriendInvitedSignal FriendInvitedSignal { get; set; }

        public void Initialize()
        {
            var postJoinRoomSignal = PostJoinRoomSignal;
            if (postJoinRoomSignal is null)
                return;

            postJoinRoomSignal.Register(OnPostJoinRoom);
        }

        public void Dispose()
        {
            var postJoinRoomSignal = PostJoinRoomSignal;
            if (postJoinRoomSignal is null)
                return;

            postJoinRoomSignal.UnRegister(OnPostJoinRoom);
        }

        private void OnPostJoinRoom()
        {
            // Cleared first, so a join that sends nothing or whose request fails leaves the
            // context marked as not invited.
            CustomGameContext.Invited = false;
            if (CustomGameContext is not null && ClientService is not null && APIService is not null && CustomGameContext.FriendsToInvite is not null && 
                CustomGameContext.FriendsToInvite.Length > 0)
            {
                // The whole ID array and the current room ID go in one request, and OnInvited runs
                // when the response arrives.
                APIService.GameInvite(CustomGameContext.FriendsToInvite, ClientService.RoomID, OnInvited);
            }
        }

        private void OnInvited(Response response)
        {
            if (response.Success && CustomGameContext is not null && CustomGameContext.FriendsToInvite is not null && 
                CustomGameContext.FriendsToInvite.Length > 0)
            {
                // Fires once per ID, so IDs [5, 9] fire 5 and then 9. When no signal is injected,
                // every iteration is skipped but Invited is still set to true.
                for (int i = 0; i < CustomGameContext.FriendsToInvite.Length; i++)
                {
                    var invited = FriendInvitedSignal;
                    if (invited is null)
                        continue;

                    invited.Fire(CustomGameContext.FriendsToInvite[i]);
                }

                CustomGameContext.Invited = true;
            }
        }
    }
}
