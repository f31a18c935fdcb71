// Stand-in for the PreciseLocale native plugin: the device's two-letter region, from the OS culture.
using System.Globalization;

public static class PreciseLocale {
    public static string GetRegion () {
        string culture = CultureInfo.CurrentCulture.Name;
        return culture.Contains ('-') ? new RegionInfo (culture).TwoLetterISORegionName : RegionInfo.CurrentRegion.TwoLetterISORegionName;
    }
}
