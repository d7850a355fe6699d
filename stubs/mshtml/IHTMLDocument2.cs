// Stand-in for Internet Explorer's document interfaces (the Microsoft.mshtml interop assembly is
// not served here): only the members that SummaryView and Tx call, declared as COM dispatch interfaces
// with the real IIDs, so the browser's document casts to them and each call goes through IDispatch by name.
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    public interface IHTMLDocument2
    {
        IHTMLElement body { get; }

        IHTMLStyleSheet createStyleSheet(string bstrHref, int lIndex);

        bool execCommand(string cmdID, bool showUI, object value);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLElement
    {
        IHTMLStyle style { get; }
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F25E-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLStyle
    {
        string overflow { get; set; }
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F2E3-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLStyleSheet
    {
        string cssText { get; set; }
    }
}
