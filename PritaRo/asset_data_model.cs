/*
 * Plain data classes that Newtonsoft.Json maps to and from JSON: an asset_list carries links, a
 * count and an array of asset_item, and each asset_item holds asset_permission objects with their
 * own entity arrays. They hold no logic, and only mimeType is given a non-default value when its
 * key is absent.
 */
using Newtonsoft.Json;
using System;

namespace PritaRo
{
    /// <summary>
    /// Class asset_permission represents Multiview Asset permission object.
    /// </summary>
    public class asset_permission
    {
        #region properties
        public Guid id { get; set; }
        public string selfLink { get; set; }
        public string name { get; set; }
        public string role { get; set; }

        /// <summary>
        /// A public field rather than a property; Newtonsoft.Json still reads and writes it, and it
        /// stays null when the JSON omits it.
        /// </summary>
        public asset_permission_entity[] entities;
        #endregion

        /// <summary>
        /// Class constructor.
        /// </summary>
        public asset_permission()
        {

        }
    }

    /// <summary>
    /// Class asset_item represents Multiview Asset object.
    /// </summary>
    public class asset_item : item_for_ui_list
    {
        #region constructor
        public asset_item() { }
        #endregion

        #region properties
        public Guid id { get; set; }
        public string selfLink { get; set; }

        /// <summary>
        /// Populate makes the deserializer set mimeType to the value below when the JSON has no
        /// such key. An asset_item built with new in code still starts with null, because the
        /// attribute alone does not assign it.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [System.ComponentModel.DefaultValue("application/vnd.mn-dam.folder")]
        public string mimeType { get; set; }
        public string description { get; set; }
        public string urlForDownload { get; set; }
        public object[] tags { get; set; }
        public string downloadLink { get; set; }
        public string fileExtension { get; set; }
        public string fileName { get; set; }
        public long fileSize { get; set; }
        public bool isSticky { get; set; }
        public asset_permission[] permissions { get; set; }
        #endregion
    }

    /// <summary>
    /// Class asset_list represents Mulriview Asset list object.
    /// </summary>
    public class asset_list
    {
        #region properties
        public string selfLink { get; set; }
        public string nextLink { get; set; }
        public int totalItems { get; set; }

        public asset_item[] items { get; set; }
        #endregion

        /// <summary>
        /// Class Constructor.
        /// </summary>
        public asset_list() { }
    }
}
