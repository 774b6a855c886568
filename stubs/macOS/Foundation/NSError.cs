// Stand-in (macOS frameworks): Foundation.NSError; the stand-in's devices report none.
namespace Foundation
{
    public class NSError : NSObject
    {
    }
}
