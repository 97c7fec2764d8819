// Stand-in for the host platform's product version.
namespace NationalInstruments
{
    public static class ProductVersion
    {
        public static string VersionString
        {
            get { return typeof(ProductVersion).Assembly.GetName().Version.ToString(); }
        }
    }
}
