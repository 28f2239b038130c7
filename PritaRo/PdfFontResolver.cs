/*
 * Supplies PdfSharpCore with Roboto font files. ResolveTypeface maps a family name plus bold and
 * italic flags to a face name built from a folder path and a file name. PdfSharpCore then passes
 * that face name to GetFont, which asks the platform IDeviceInfoService for the font's bytes.
 */
using System;
using PdfSharpCore.Fonts;
using Xamarin.Forms;

namespace PritaRo
{
    public class PdfFontResolver : IFontResolver
    {
        public string DefaultFontName => "Roboto";

        public byte[] GetFont(string faceName)
        {
            return DependencyService.Get<IDeviceInfoService>().GetFont(faceName);
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            string fontPath = "Fonts";
            if (DeviceUtility.DeviceFamily == DeviceFamily.iOS)
            {
                fontPath = "Fonts";
            }

            if (familyName.Equals("Roboto", StringComparison.CurrentCultureIgnoreCase))
            {
                if (isBold && isItalic)
                {
                    return new FontResolverInfo(fontPath + "/Roboto/Roboto-BoldItalic.ttf");
                }
                if (isBold)
                {
                    return new FontResolverInfo(fontPath + "/Roboto/Roboto-Bold.ttf");
                }
                if (isItalic)
                {
                    return new FontResolverInfo(fontPath + "/Roboto/Roboto-Italic.ttf");
                }
                return new FontResolverInfo(fontPath + "/Roboto/Roboto-Regular.ttf");
            }
            // Any family other than Roboto (compared ignoring case) resolves to null, so only the
            // four Roboto faces come from here.
            return null;
        }
    }
}
