/*
 * Holds one menu row read from a CSV line and parses extra restriction codes packed into the
 * action column. The action text is split on '*': the first piece becomes ActionToPerform, and
 * each later piece may restrict the row to Recorder, Camera or Software products. Recorder pieces
 * can also carry family names to exclude or to require. Row padding is then chosen from the device
 * family and, on Android, from whether the device is a tablet.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace PritaRo
{
    public class FunctionsList
    {
        public FunctionsList(string name, string details, string image, string actionToPerform, string parameter = "")
        {
            // changes from csv parameter file
            Name = name;
            Details = details;
            Image = image;
            ActionToPerform = actionToPerform;
            Parameter = parameter;

            // additionally - custom defaults and special parsing
            notFirst = 1;
            notLast = 1;
            rowPadding = new Thickness(0, 2, 0, 2);

            // Example: "OpenPage*Recorder~Alpha~Beta Series*Camera" gives ActionToPerform
            // "OpenPage", types Recorder and Camera, and exclusions "Alpha Series" and "Beta
            // Series". A null action throws here.
            if (actionToPerform.Contains("*"))
            {
                string[] parameters = actionToPerform.Split('*');
                if (parameters.Length > 0) ActionToPerform = parameters[0];
                if (parameters.Length > 1)
                {
                    for (int i = 1; i < parameters.Length; i++)
                    {
                        // Recorder is matched by substring because its piece also carries a family
                        // list, while Camera and Software must match the whole piece exactly; a
                        // repeated piece adds its type again.
                        if (parameters[i].Contains(ProductCategory.Recorder.ToString()))
                        {
                            restrictedProductTypeList.Add(ProductCategory.Recorder);
                            // Entries after the first '~' are exclusions; '~' is checked first, so
                            // when a piece holds both '~' and '&' its '&' entries are ignored.
                            if (parameters[i].Contains("~"))
                            {
                                string[] exclusionList = parameters[i].Split('~');
                                for (int j = 1; j < exclusionList.Length; j++)
                                {
                                    string tempEntry = exclusionList[j];
                                    // Names lacking "Series" get " Series" appended, so "Alpha"
                                    // and "Alpha Series" both store as "Alpha Series".
                                    if (!tempEntry.Contains("Series"))
                                    {
                                        tempEntry = tempEntry + " Series";
                                    }
                                    exclusionFamilyList.Add(tempEntry);
                                }
                            }
                            else if (parameters[i].Contains("&"))
                            {
                                string[] restrictionList = parameters[i].Split('&');
                                for (int j = 1; j < restrictionList.Length; j++)
                                {
                                    string tempEntry = restrictionList[j];
                                    if (!tempEntry.Contains("Series"))
                                    {
                                        tempEntry = tempEntry + " Series";
                                    }
                                    restrictionFamilyList.Add(tempEntry);
                                }
                            }
                        }
                        else if (parameters[i] == ProductCategory.Camera.ToString())
                        {
                            restrictedProductTypeList.Add(ProductCategory.Camera);
                        }
                        else if (parameters[i] == ProductCategory.Software.ToString())
                        {
                            restrictedProductTypeList.Add(ProductCategory.Software);
                        }
                    }
                }
            }

            // set row padding
            if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
            {
                // Android tablets get 10 units above and below each row and phones get 1, Apple
                // devices get 5, and any other family keeps the default of 2.
                if (DependencyService.Get<IDeviceInfoService>().IsTablet())
                {
                    rowPadding = new Thickness(0, 10, 0, 10);
                }
                else
                {
                    rowPadding = new Thickness(0, 1, 0, 1);
                }
            }
            else if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
            {
                rowPadding = new Thickness(0, 5, 0, 5);
            }
        }
        public string Name { get; private set; }
        public string Details { get; private set; }
        public string Image { get; private set; }
        public string ActionToPerform { get; private set; }
        public string Parameter { get; private set; }
        public int notLast { get; set; }
        public int notFirst { get; set; }
        public Thickness rowPadding { get; set; }
        public double imageHeight { get; set; }
        /// <summary>
        /// Initialized at declaration, which runs before the constructor body, so the parsing above
        /// can add to these lists.
        /// </summary>
        public List<ProductCategory> restrictedProductTypeList = new List<ProductCategory>();
        public List<string> exclusionFamilyList = new List<string>();
        public List<string> restrictionFamilyList = new List<string>();
    }
}
