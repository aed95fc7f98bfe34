/*
 * Internal four-value enum; NeedMoreData is 0, the default value.
 */
namespace ObbeNia.NetHttp.Parsers
{
    internal enum ParserState
    {
        NeedMoreData,
        Done,
        Invalid,
        DataTooBig
    }
}
