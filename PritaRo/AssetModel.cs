/*
 * Plain data shapes for asset folders: an asset_folders_list holds an array of asset_folder, each
 * pairing a product name with its asset_item array, and asset_permission_entity carries a type
 * string and a value string.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SQLite;
using Plugin.Messaging;

using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using System.Net.Http;
using Acr.UserDialogs;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using System.Drawing.Imaging;
using System.IO.Compression;

namespace PritaRo
{
    public class asset_permission_entity
    {
        public string type { get; set; }
        public string value { get; set; }
    }

    public class asset_folder
    {
        public string product_name { get; set; }
        public asset_item[] items { get; set; }
    }

    public class asset_folders_list
    {
        public asset_folder[] product_folders { get; set; }
    }
}
