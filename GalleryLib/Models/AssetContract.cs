using Newtonsoft.Json;
using System;

namespace GalleryLib.Models
{
    /// <summary>
    /// Address and Name bind by case-insensitive name. TotalSupply is kept as a string, so any
    /// numeric use must parse it. CreatedDate is a non-nullable DateTime, so a null or unparseable
    /// created_date makes deserialization fail.
    /// </summary>
    public class AssetContract
    {
        /// <summary>
        /// The blockchain address for the asset contract. 
        /// This address is the same across all NFTs issued by the same asset contract.
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// What rendering type this asset's contract uses; can be either semi-fungible or non-fungible.
        /// </summary>
        [JsonProperty("asset_contract_type")]
        public string AssetContractType { get; set; }
        /// <summary>
        /// The name of the NFT base contract. This contains the name used for all NFTs minted by this contract, and not the name of the individual NFT itself. 
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// When the asset contract was created.
        /// </summary>
        [JsonProperty("created_date")]
        public DateTime CreatedDate { get; set; }
        /// <summary>
        /// What version of ERC-721 the asset contract implements.
        /// </summary>
        [JsonProperty("nft_version")]
        public string NftVersion { get; set; }
        /// <summary>
        /// The type of the NFT on the blockchain. Accepted values for schema_name are "ERC721" or "ERC1155".
        /// </summary>
        [JsonProperty("schema_name")]
        public string SchemaName { get; set; }
        /// <summary>
        /// The total number of tokens within this asset contract. For NFTs, this is typically 1.
        /// </summary>
        [JsonProperty("total_supply")]
        public string TotalSupply { get; set; }
    }
}
