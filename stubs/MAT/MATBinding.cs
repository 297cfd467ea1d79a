// Stands in for the MobileAppTracking (MAT / Tune) plug-in's MATBinding. No tracking server is
// reached: what the game sets up is only recorded.
public class MATBinding
{
    public static string AdvertiserId;
    public static string ConversionKey;
    public static string PackageName;

    public static void Init(string advertiserId, string conversionKey)
    {
        AdvertiserId = advertiserId;
        ConversionKey = conversionKey;
    }

    public static void SetPackageName(string packageName)
    {
        PackageName = packageName;
    }
}
