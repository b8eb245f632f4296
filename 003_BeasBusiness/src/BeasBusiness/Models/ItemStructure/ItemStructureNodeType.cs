/*
 * Kinds of item-structure node, serialized to JSON by name, not number.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.ItemStructure
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ItemStructureNodeType { Item, Material, Operation }
}
