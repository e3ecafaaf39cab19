using Newtonsoft.Json;

namespace IxveLor.Client.Models;

/// <summary>
/// API model, which represents a category.
/// </summary>
public class CategoryApiModel
{
    /// <summary>
    /// The unique ID of the category.
    /// </summary>
    [JsonProperty("ID")]
    public string? Id { get; set; }

    /// <summary>
    /// The icon of the category.
    /// </summary>
    [JsonProperty("Icon")]
    public int Icon { get; set; }

    /// <summary>
    /// The icon path of the category.
    /// </summary>
    [JsonProperty("IconPath")]
    public string? IconPath { get; set; }

    /// <summary>
    /// The name of the category.
    /// </summary>
    [JsonProperty("Name")]
    public string? Name { get; set; }

    /// <summary>
    /// The priority of the category.
    /// </summary>
    [JsonProperty("Priority")]
    public int Priority { get; set; }
}
