// Stand-in (macOS frameworks): Foundation.NSError, an error with a description.
namespace Foundation
{
    public class NSError : NSObject
    {
        public NSError()
        {
        }

        readonly string _description;

        internal NSError(string description)
        {
            _description = description;
        }

        public override string ToString() => _description ?? base.ToString();
    }
}
