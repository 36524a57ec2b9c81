/*
 * Enumerates targets of a Content-Security-Policy, with members named after directives from
 * base-uri through the element and attribute variants of script-src and style-src.
 */
namespace WE.Flow.Html.Core.Optional.Middleware.CSP
{
    public enum CSPTarget
    {
        BaseUri,
        ConnectSrc,
        Default,
        FrameSrc,
        FrameAncestors,
        FontSrc,
        FormAction,
        ImgSrc,
        MediaSrc,
        ObjectSrc,
        ScriptSrc,
        ScriptSrcElem,
        ScriptSrcAttr,
        StyleSrc,
        StyleSrcAttr,
        StyleSrcElem
    }
}
