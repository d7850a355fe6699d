/*
 * Names the ways a data-service call can be served.
 */
namespace PrileRel.Utils
{
    public enum Mode
    {
        Offline,
        Online,
        Standalone,
        TodayOnly,
        MANUAL
    }
}
