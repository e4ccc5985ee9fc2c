using System.Collections.Generic;
using Newtonsoft.Json;

namespace solsaVex.ExternalApi
{
    /// <summary>
    /// Client du service de fidélité Avomark (REST, JSON).
    /// </summary>
    public class AvomarkApi
    {
        // -+-----+- TYPES ECHANGES -+-----+-

        public class Customer
        {
            [JsonProperty("id")] public long? Id { get; set; }
            [JsonProperty("code")] public string Code { get; set; }
            [JsonProperty("civility")] public string Civility { get; set; }
            [JsonProperty("lastname")] public string Lastname { get; set; }
            [JsonProperty("firstname")] public string Firstname { get; set; }
            [JsonProperty("email")] public string Email { get; set; }
            [JsonProperty("mobile")] public string Mobile { get; set; }
            [JsonProperty("phone")] public string Phone { get; set; }
            [JsonProperty("dayBirthday")] public string DayBirthday { get; set; }
            [JsonProperty("monthBirthday")] public string MonthBirthday { get; set; }
            [JsonProperty("yearBirthday")] public string YearBirthday { get; set; }
            [JsonProperty("emailAuthorized")] public bool? EmailAuthorized { get; set; }
            [JsonProperty("smsAuthorized")] public bool? SmsAuthorized { get; set; }
            [JsonProperty("isActive")] public bool? IsActive { get; set; }
            [JsonProperty("noFidelity")] public bool? NoFidelity { get; set; }
            [JsonProperty("rgpd")] public int? Rgpd { get; set; }
            [JsonProperty("createdDate")] public string CreatedDate { get; set; }
            [JsonProperty("address")] public Address Address { get; set; }
            [JsonProperty("cards")] public string[] Cards { get; set; }
        }

        public class Address
        {
            [JsonProperty("address1")] public string Address1 { get; set; }
            [JsonProperty("address2")] public string Address2 { get; set; }
            [JsonProperty("address3")] public string Address3 { get; set; }
            [JsonProperty("zipcode")] public string ZipCode { get; set; }
            [JsonProperty("city")] public string City { get; set; }
            [JsonProperty("country")] public string Country { get; set; }
            [JsonProperty("countryIso")] public string CountryIso { get; set; }
        }

        /// <summary>Opération JSON Patch (RFC 6902).</summary>
        public class PatchOperation
        {
            public PatchOperation() { }

            public PatchOperation(string op, string path, string value)
            {
                Op = op;
                Path = path;
                Value = value;
            }

            [JsonProperty("op")] public string Op { get; set; }
            [JsonProperty("path")] public string Path { get; set; }
            [JsonProperty("value")] public string Value { get; set; }
        }

        public class Voucher
        {
            [JsonProperty("uuid")] public string Uuid { get; set; }
            [JsonProperty("number")] public string Number { get; set; }
            [JsonProperty("type")] public string Type { get; set; }
            [JsonProperty("amount")] public decimal? Amount { get; set; }
            [JsonProperty("percentage")] public decimal? Percentage { get; set; }
            [JsonProperty("tickoff")] public bool? Tickoff { get; set; }
            [JsonProperty("canBeTickoff")] public bool? CanBeTickoff { get; set; }
            [JsonProperty("status")] public int? Status { get; set; }
            [JsonProperty("startValidityDate")] public string StartValidityDate { get; set; }
            [JsonProperty("endValidityDate")] public string EndValidityDate { get; set; }
            [JsonProperty("description")] public string Description { get; set; }
            [JsonProperty("name")] public string Name { get; set; }
            [JsonProperty("text")] public string Text { get; set; }
            [JsonProperty("card")] public string Card { get; set; }
        }
    }
}
