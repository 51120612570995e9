// Stands in for the game's web backend: its account endpoints (/account/*). A device's guest login and a MIDATOR
// login each map to one user; /account/access issues the user token that the later requests carry. The MIDATOR
// "email" with the verify code is printed on the console.
using System;
using Newtonsoft.Json.Linq;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Core.WebServices.Responses.Game;

namespace Backend
{
    public static class AccountRoutes
    {
        public static void Register(Routes routes)
        {
            routes.Open("/account/access", Access);
            routes.Open("/account/register", AccountRegister);
            routes.Open("/account/login", LogIn);
            routes.Open("/account/verify", Verify);
            routes.Open("/account/logout", LogOut);
            routes.Open("/account/check-platform", CheckPlatform);
            routes.Open("/account/switch", Switch);
        }

        private static string DeviceKey(JToken data)
        {
            return (string)data["device_type"] + ":" + (string)data["device_id"];
        }

        private static string MidatorID(JToken data)
        {
            return ((string)data["midator_id"] ?? string.Empty).Trim().ToLowerInvariant();
        }

        /// <summary>
        /// The device's guest account (made on its first access).
        /// </summary>
        private static Account DeviceUser(Call call, string deviceKey)
        {
            int userID;
            if (call.State.Devices.TryGetValue(deviceKey, out userID) && call.State.Users.ContainsKey(userID))
            {
                return call.State.Users[userID];
            }

            Account account = call.Backend.NewAccount();
            call.State.Devices[deviceKey] = account.UserID;
            Console.WriteLine("  new user {0} for device {1}", account.UserID, deviceKey);
            return account;
        }

        private static object Access(Call call)
        {
            JToken data = call.Data;
            Account account;
            string midatorID = MidatorID(data);

            if (midatorID.Length > 0)
            {
                MidatorAccount midator;
                if (!call.State.Midator.TryGetValue(midatorID, out midator) || midator.UserID == 0 || !midator.Tokens.Contains((string)data["midator_token"]))
                {
                    throw new Refusal(401, 401, "Invalid MIDATOR login");
                }

                account = call.Backend.User(midator.UserID);
            }
            else
            {
                account = DeviceUser(call, DeviceKey(data));
            }

            account.Token = account.Token ?? call.Backend.NewToken();
            return new AccountAccessResponse
            {
                Data = new AccountAccessData
                {
                    Auth = new AuthPayload { UserID = account.UserID, UserToken = account.Token },
                    CurrentTime = Service.Now,
                    NotificationChannel = Push.Channel(account.UserID)
                }
            };
        }

        private static void SendCode(Call call, MidatorAccount midator)
        {
            midator.Code = call.Backend.NewCode();
            Console.WriteLine("  email to {0}: your MIDATOR verification code is {1}", midator.ID, midator.Code);
        }

        private static object AccountRegister(Call call)
        {
            string midatorID = MidatorID(call.Data);
            MidatorAccount midator;
            if (call.State.Midator.TryGetValue(midatorID, out midator) && midator.UserID != 0)
            {
                return new AccountRegisterResponse { Data = new AccountRegisterResponseData { UserFound = true } };
            }

            midator = new MidatorAccount { ID = midatorID };
            call.State.Midator[midatorID] = midator;
            SendCode(call, midator);
            return new AccountRegisterResponse { Data = new AccountRegisterResponseData { UserFound = false } };
        }

        private static object LogIn(Call call)
        {
            MidatorAccount midator;
            bool found = call.State.Midator.TryGetValue(MidatorID(call.Data), out midator) && midator.UserID != 0;
            if (found)
            {
                SendCode(call, midator);
            }

            return new AccountLoginResponse { Data = new AccountLoginResponseData { UserFound = found } };
        }

        /// <summary>
        /// The code from the "email" logs in: a new MIDATOR account takes the device's guest user (unless that one has
        /// a MIDATOR account already), and the answer carries the MIDATOR token for /account/access.
        /// </summary>
        private static object Verify(Call call)
        {
            JToken data = call.Data;
            MidatorAccount midator;
            if (!call.State.Midator.TryGetValue(MidatorID(data), out midator) || midator.Code == null || midator.Code != (string)data["midator_code"])
            {
                return new AccountVerifyResponse { Data = new AccountVerifyResponseData { CodeInvalid = true } };
            }

            if (midator.UserID == 0)
            {
                // A device that hasn't logged in yet sends no id: the account gets a new user
                Account account = string.IsNullOrEmpty((string)data["device_id"]) ? call.Backend.NewAccount() : DeviceUser(call, DeviceKey(data));
                if (account.MidatorID != null)
                {
                    account = call.Backend.NewAccount();
                }

                account.MidatorID = midator.ID;
                midator.UserID = account.UserID;
                Console.WriteLine("  MIDATOR account {0} is user {1}", midator.ID, midator.UserID);
            }

            midator.Code = null;
            string token = call.Backend.NewToken();
            midator.Tokens.Add(token);
            return new AccountVerifyResponse { Data = new AccountVerifyResponseData { MidatorID = midator.ID, MidatorToken = token } };
        }

        private static object LogOut(Call call)
        {
            return new AccountLogoutResponse { Data = new AccountLogoutResponseData { LoggedOut = call.State.Midator.ContainsKey(MidatorID(call.Data)) } };
        }

        /// <summary>
        /// A platform login (e.g. Steam) is the device's account, unless it already belongs to another user: then the
        /// client may switch to that one.
        /// </summary>
        private static object CheckPlatform(Call call)
        {
            JToken data = call.Data;
            Account device = DeviceUser(call, DeviceKey(data));
            string platformKey = (string)data["platform_type"] + ":" + (string)data["platform_id"];
            int platformUser;
            if (!call.State.Devices.TryGetValue(platformKey, out platformUser))
            {
                call.State.Devices[platformKey] = platformUser = device.UserID;
            }

            Account account = call.Backend.User(platformUser);
            return new AccountCheckPlatformResponse
            {
                Data = new AccountCheckPlatformResponseData
                {
                    AccountStatus = platformUser == device.UserID ? AccountStatus.Success_Current : AccountStatus.Success_Switch_Alias,
                    MidatorID = account.MidatorID,
                    UserID = account.UserID,
                    LevelID = account.Data.Profile.LevelID,
                    Alias = account.Data.Profile.Alias
                }
            };
        }

        private static object Switch(Call call)
        {
            JToken data = call.Data;
            int platformUser;
            if (!call.State.Devices.TryGetValue((string)data["platform_type"] + ":" + (string)data["platform_id"], out platformUser))
            {
                throw new Refusal(404, 404, "No account for that platform login");
            }

            call.State.Devices[DeviceKey(data)] = platformUser;
            return new AccountSwitchResponse
            {
                Data = new AccountSwitchResponseData { AccountStatus = AccountStatus.Success_Current_Restart_Game, UserID = platformUser }
            };
        }
    }
}
