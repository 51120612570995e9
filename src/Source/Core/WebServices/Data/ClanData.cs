using Newtonsoft.Json;
using System;

namespace Source.Core.WebServices.Data {
    /// <summary>
    /// Represents a bit of data relating a clan.
    /// </summary>
    [Serializable]
    public sealed class ClanData {
        /// <summary>
        /// Initializes a new Clan Data.
        /// </summary>
        public ClanData() { }

        /// <summary>
        /// The clan's ID.
        /// </summary>
        [JsonProperty("clan_id")]
        public int ClanID { get; set; }
        /// <summary>
        /// The clan's code name.
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }
        /// <summary>
        /// The clan's display name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// The clan's motto.
        /// </summary>
        [JsonProperty("motto")]
        public string Motto { get; set; }
        /// <summary>
        /// The clan's tag.
        /// </summary>
        [JsonProperty("tag")]
        public string tag { get; set; }
        /// <summary>
        /// The clan's emblem.
        /// </summary>
        [JsonProperty("tag_symbol")]
        public int TagSymbol { get; set; }
        /// <summary>
        /// The tag's first color.
        /// </summary>
        [JsonProperty("tag_color1")]
        public int TagColor1 { get; set; }
        /// <summary>
        /// The tag's second color.
        /// </summary>
        [JsonProperty("tag_color2")]
        public int TagColor2 { get; set; }
        /// <summary>
        /// The clan's member count.
        /// </summary>
        [JsonProperty("member_amount")]
        public int MemberAmount { get; set; }
        /// <summary>
        /// The owner's ID.
        /// </summary>
        [JsonProperty("owner_id")]
        public int OwnerID { get; set; }
        /// <summary>
        /// The clan's minimal Valor to match.
        /// </summary>
        [JsonProperty("min_valor")]
        public int MinValor { get; set; }
        /// <summary>
        /// The date the clan was created.
        /// </summary>
        [JsonProperty("date_created")]
        public long DateCreated { get; set; }
        /// <summary>
        /// The clan's location.
        /// </summary>
        [JsonProperty("location_id")]
        public int LocationID { get; set; }
        /// <summary>
        /// The clan's privacy type.
        /// </summary>
        [JsonProperty("type")]
        public ClanType ClanType { get; set; }
        /// <summary>
        /// The clan's valor.
        /// </summary>
        [JsonProperty("clan_valor")]
        public int Valor { get; set; }
        /// <summary>
        /// The clan's rank.
        /// </summary>
        [JsonProperty("valor_ranked")]
        public string ValorRanking { get; set; }

        public ClanData Clone() {
            return new ClanData {
                ClanID = ClanID,
                Code = Code,
                Name = Name,
                Motto = Motto,

                tag = tag,
                TagSymbol = TagSymbol,
                TagColor1 = TagColor1,
                TagColor2 = TagColor2,

                MemberAmount = MemberAmount,
                OwnerID = OwnerID,
                MinValor = MinValor,
                DateCreated = DateCreated,
                LocationID = LocationID,
                ClanType = ClanType,
                Valor = Valor,
                ValorRanking = ValorRanking,
            };
        }
        public bool CanInviteUsers(int userID) {
            return ClanType == ClanType.Open || OwnerID == userID;
        }
        public bool CanRequestJoin(int userID) {
            return ClanType != ClanType.Closed;
        }
    }
}
