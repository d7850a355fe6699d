/*
 * Declares a ScannerAPI class whose only member is an empty parameterless constructor.
 */
namespace PrileRel.Service.Remote
{
    public class ScannerAPI
    {
        public ScannerAPI()
        {
        }
    }
}
