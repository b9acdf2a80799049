using Newtonsoft.Json;
using System;

namespace GalleryLib.Models
{
    /// <summary>
    /// Unlike Event.EventTimestamp, the dates and the index are kept as raw strings, so nothing is
    /// parsed or validated here.
    /// </summary>
    public class Transaction
    {
        /// <summary>
        /// Id has no JsonProperty attribute and binds by name.
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// Account data on who the transaction is from.
        /// </summary>
        [JsonProperty("from_account")]
        public Account FromAccount { get; set; }
        /// <summary>
        /// Account data on who the transaction is to.
        /// </summary>
        [JsonProperty("to_account")]
        public Account ToAccount { get; set; }
        /// <summary>
        /// When the transaction was created.
        /// </summary>
        [JsonProperty("created_date")]
        public string CreatedDate { get; set; }
        /// <summary>
        /// When the transaction was last modified.
        /// </summary>
        [JsonProperty("modified_date")]
        public string ModifiedDate { get; set; }
        /// <summary>
        /// Hash address of transaction.
        /// </summary>
        [JsonProperty("transaction_hash")]
        public string TransactionHash { get; set; }
        /// <summary>
        /// Index number of transaction.
        /// </summary>
        [JsonProperty("transaction_index")]
        public string TransactionIndex { get; set; }
    }
}
