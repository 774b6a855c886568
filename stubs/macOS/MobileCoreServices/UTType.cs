// Stand-in (macOS frameworks): MobileCoreServices.UTType, the identifiers of file types.
namespace MobileCoreServices
{
    public static class UTType
    {
        public static string PNG => "public.png";
    }
}
