/*
 * Rewrites raw article HTML so it loads from the given virtual folder host: content paths become
 * https URLs under it, a viewport tag and dictionary script are added after the head tag, and some
 * script fragments and a debug span are stripped.
 */
namespace GuiWInFrame;

public static class ArticleContentModifier
{
    private static readonly string headHtml =
        @"<head>
<meta name=""viewport"" content=""initial-scale=1.0"" />
<script src=""https://__VIRTUALFOLDER__/js/dictionary.js""></script>";

    public static string CleanUpRawHtml(string html, string virtualFolder)
    {
        if (string.IsNullOrEmpty(html)) return html;

        // The first replacement handles slash-prefixed /Content/ paths, while relative
        // href="Content/ links lack the slash and get their own replacement further down.
        return html.Replace("/Content/", "https://" + virtualFolder + "/")
            .Replace("<head>", headHtml.Replace("__VIRTUALFOLDER__", virtualFolder))
            .Replace("webReader.webReaderChange(TYPE)", "")
            .Replace(@"<span class=""def"" style=""font-size: 7pt;"">
            <div id=""numeroUno""/>
            <div id=""Debug""/>
        </span>", "").Replace("href=\"Content/", "href=\"https://" + virtualFolder + "/")
            .Replace("m_path = 'notSet';", "")
            .Replace("http://", "https://")
            .Replace("isDefined(PATH,'rootpath');", "");
    }
}
