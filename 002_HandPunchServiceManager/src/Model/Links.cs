/*
 * Holds public static URL strings for buying a license, help, about, support, bug reports and
 * feature requests. They are mutable static fields, not constants. About shares its value with
 * BuyLicense, and ReportBug shares its value with RequestFeature.
 */
namespace HandPunchServiceManager.Model
{
    public class Links
    {
        public static string BuyLicense = "https://www.vendor.example/handpunch-software/handpunch-service/";
        public static string Help = "https://www.vendor.example/handpunch-software/handpunch-service-help/";
        public static string About = "https://www.vendor.example/handpunch-software/handpunch-service/";
        public static string Support = "https://www.vendor.example/support/";
        public static string ReportBug = "https://www.vendor.example/handpunch-software/feature-request/";
        public static string RequestFeature = "https://www.vendor.example/handpunch-software/feature-request/";
    }
}
