/*
 * Holds an asset count, a sequence of asset items and an error flag, all set once by the
 * constructor and read-only to other classes.
 */
using System.Collections.Generic;
using PritaRo.SourceCode.Utilities;
using Xamarin.Forms;

namespace PritaRo.FirmwareUpgrade
{
    public class AssetsInfo
    {
        public int assetsCount { get; private set; }
        public IEnumerable<asset_item> assets { get; private set; }

        public AssetsInfo(int assetsCount, IEnumerable<asset_item> assets, bool errorFound)
        {
            this.assets = assets;
            this.assetsCount = assetsCount;
            this.errorFound = errorFound;
        }

        public bool errorFound { get; private set; }
    }
}
