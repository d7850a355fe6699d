// Plain stand-in for Internet Explorer's document interfaces (the Microsoft.mshtml interop assembly is
// not served here): only the members that SummaryView and Tx call.
namespace mshtml
{
    public interface IHTMLDocument2
    {
        IHTMLElement body { get; }

        IHTMLStyleSheet createStyleSheet(string bstrHref, int lIndex);

        bool execCommand(string cmdID, bool showUI, object value);
    }

    public interface IHTMLElement
    {
        IHTMLStyle style { get; }
    }

    public interface IHTMLStyle
    {
        string overflow { get; set; }
    }

    public interface IHTMLStyleSheet
    {
        string cssText { get; set; }
    }
}
