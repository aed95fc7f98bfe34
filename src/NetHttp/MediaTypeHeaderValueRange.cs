/*
 * Internal three-value enum; None is 0, so defaults read None.
 */
namespace ObbeNia.NetHttp
{
    internal enum MediaTypeHeaderValueRange
    {
        None,
        SubtypeMediaRange,
        AllMediaRange
    }
}
