/*
 * Copies a client's Id and main phone number from an IClient. A null client leaves both properties
 * null.
 */
using Resto.Front.Api.Data.Brd;
using System;
using System.Linq;

namespace Plugin.BeInTouch.App.Models
{
    /// <summary>
    /// Клиент
    /// </summary>
    public class MobileClient
    {
        /// <summary>
        /// Id
        /// </summary>
        public Guid? Id { get; set; }

        /// <summary>
        /// Телефон
        /// </summary>
        public string Phones { get; set; }

        public MobileClient(IClient client)
        {
            Id = client?.Id;
            // Only a phone flagged IsMain is taken; if none is flagged, Phones stays null even
            // when the client has other numbers.
            Phones = client?.Phones.FirstOrDefault(i => i.IsMain)?.Value;
        }
    }
}
