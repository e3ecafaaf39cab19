/*
 * Web addresses for the privacy, terms-of-use and contact pages, kept as compile-time string
 * constants.
 */
namespace IxveLor.Common.Constants;

public static class ApplicationLinks
{
    public const string LegalLink = "https://www.vendor.example/privacy";
    public const string TermsAndConditionsLink = "https://www.vendor.example/app-terms-of-use";
    public const string HelpLink =
        "https://www.vendor.example/contact-us";
}
