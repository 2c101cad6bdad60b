/*
 * Converts between HTML and plain text and prepares mail HTML for display, working on
 * HtmlAgilityPack node trees. The plain-text path walks nodes recursively, writing line breaks,
 * bullets and tabs around the text of child nodes according to the element. ScrubHTML pulls the
 * style blocks out and cleans them with SanitizeCss. It then runs the rest through a configured
 * Ganss.Xss HtmlSanitizer while shielding non-breaking spaces, rebuilds a full document and
 * post-processes links, images and empty paragraphs. Smaller helpers encode plain text as div
 * lines, splice content or CSS into an existing document, and strip conditional comments before
 * parsing.
 */
using System;
using System.IO;
using HtmlAgilityPack;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

namespace PritaTo.Client.Common
{
    public static class HtmlAgility
    {
        /// <summary>
        /// Placeholder swapped in for every form of non-breaking space before sanitizing, and
        /// swapped back to &amp;nbsp; afterwards.
        /// </summary>
        private const string NBSP_replacementString = "\uFFFC";

        /// <summary>
        /// Reads the HTML from a file path and returns its plain text; unlike the string overload,
        /// it leaves U+00A0 characters in place.
        /// </summary>
        public static string Convert(string path)
        {
            var doc = new HtmlDocument();
            doc.Load(path);

            var sw = new StringWriter();
            ConvertToPlainText(doc.DocumentNode, sw);
            sw.Flush();
            return sw.ToString();
        }

        public static string ConvertToPlainText(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            var sw = new StringWriter();
            ConvertToPlainText(doc.DocumentNode, sw);
            sw.Flush();
            var ret = sw.ToString();
            //WORD/OUTLOOK can sometimes put in non-breaking space characters \u00A0 - convert them back to regular spaces for plaintext
            return Regex.Replace(ret, "\\u00A0", " ");
        }

        /// <summary>
        /// Recursion step: each child is converted in document order into the same writer.
        /// </summary>
        private static void ConvertContentTo(HtmlNode node, TextWriter outText)
        {
            foreach (HtmlNode subnode in node.ChildNodes)
            {
                ConvertToPlainText(subnode, outText);
            }
        }

        /// <summary>
        /// Elements write a prefix, then their children, then a suffix. For example, a ul holding
        /// li items a and b yields "* a\r\n* b\r\n", and a table with one row of cells x and y
        /// yields two CRLFs (table, then tr) followed by "x\ty\t".
        /// </summary>
        public static void ConvertToPlainText(HtmlNode node, TextWriter outText)
        {
            switch (node.NodeType)
            {
                case HtmlNodeType.Comment:
                    // don't output comments
                    break;

                case HtmlNodeType.Document:
                    ConvertContentTo(node, outText);
                    break;

                case HtmlNodeType.Text:
                    // script and style must not be output
                    string parentName = node.ParentNode.Name;
                    if ((parentName == "script") || (parentName == "style"))
                        break;

                    // get text
                    string html = ((HtmlTextNode)node).Text;

                    // is it in fact a special closing node output as text?
                    if (HtmlNode.IsOverlappedClosingElement(html))
                        break;

                    // check the text is meaningful and not a bunch of whitespaces
                    if (html.Trim().Length > 0)
                    {
                        // Text with some non-whitespace is written untrimmed, with entities such
                        // as &amp; decoded; whitespace-only nodes are dropped whole, so a lone
                        // space between two bold words is lost.
                        outText.Write(HtmlEntity.DeEntitize(html));
                    }
                    break;

                case HtmlNodeType.Element:
                    switch (node.Name)
                    {
                        case "p":
                        case "div":
                        case "br":
                        case "tr":
                        case "table":
                            // treat paragraphs as crlf
                            outText.Write("\r\n");
                            break;
                        case "li":
                            outText.Write("* ");
                            break;
                        case "img":
                            outText.Write("\n[image]\n");
                            break;
                        // Returning rather than breaking skips the children too, so title text
                        // never reaches the output.
                        case "title":
                            // don't print titles either
                            return;
                    }

                    if (node.HasChildNodes)
                    {
                        ConvertContentTo(node, outText);
                    }

                    // Closing pass: list items end their line, and table cells are tab-separated
                    // after their content.
                    switch (node.Name)
                    {
                        case "li":
                            outText.Write("\r\n");
                            break;
                        case "td":
                        case "th":
                            outText.Write("\t");
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Will scrub the passed HTML string and return a string that has the content of the 
        /// body tag (or just the entire sanitized doc if no body tag is present)
        /// </summary>
        /// <param name="html"></param>
        /// <param name="returnJustTheBody"></param>
        /// <returns></returns>
        public static string ScrubHTML(string html, bool returnJustTheBody, ResolveInlineImageUrlDelegate imageResolver = null, object imageResolverArg = null)
        {
            // Collects the text of every style element, newline-separated, so it can be cleaned by
            // SanitizeCss and put back as one style block in the head.
            var styles = "";

            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            //Collect the contents of all style tags and remove the tags
            var styleNodes = doc.DocumentNode.SelectNodes("//style");
            if (styleNodes != null)
            {
                foreach (var node in styleNodes)
                {
                    styles += node.InnerHtml + "\n";
                    // Passing false drops the element together with its content; SelectNodes
                    // returned its own collection, so removing from the tree does not disturb the
                    // loop.
                    node.ParentNode.RemoveChild(node, false);
                }
            }

            // Link elements are dropped outright, so externally referenced stylesheets are not
            // kept.
            var linkNodes = doc.DocumentNode.SelectNodes("//link");
            if (linkNodes != null)
            {
                foreach (var node in linkNodes)
                {
                    node.ParentNode.RemoveChild(node, false);
                }
            }

            // Serialized back to text because the sanitizer and the placeholder swap work on
            // strings.
            html = doc.DocumentNode.WriteTo();


            // Protect non-breaking spaces so that they survive the sanitizer

            html = html.Replace("&nbsp;", NBSP_replacementString);
            html = html.Replace("&#160;", NBSP_replacementString);
            html = html.Replace("&#xA0;", NBSP_replacementString);
            html = html.Replace("&#xa0;", NBSP_replacementString);
            // The raw U+00A0 character is covered as well as the entity spellings, so every form
            // comes back as the named entity, which the empty-paragraph check below looks for.
            html = html.Replace("\u00A0", NBSP_replacementString);
            

            // The collected CSS never goes through the HtmlSanitizer; this is its only cleaning,
            // and the removed-property list below affects only inline style attributes that the
            // sanitizer sees.
            styles = SanitizeCss(styles);


            Ganss.Xss.HtmlSanitizer sanitizer = new Ganss.Xss.HtmlSanitizer();

            // Form controls are taken off the default allow-list, so the sanitizer no longer keeps
            // them.
            foreach (string tag in new[] { "form", "input", "button", "select", "textarea", "fieldset", "legend", "label", "optgroup", "option", "datalist", "keygen", "output", "menuitem" })
            {
                sanitizer.AllowedTags.Remove(tag);
            }

            // Remove interactive widgets, progress bars, maps and areas
            foreach (string tag in new[] { "details", "summary", "progress", "meter", "map", "area" })
            {
                sanitizer.AllowedTags.Remove(tag);
            }

            // class is allowed so rules from the restored style block still match elements; cid is
            // allowed so src values that name inline attachments by content ID survive and can
            // reach the image resolver.
            sanitizer.AllowedAttributes.Add("class");
            sanitizer.AllowedSchemes.Add("cid");

            // Remove attributes that should not be needed
            foreach (string attr in new[] { "action", "method", "enctype", "contenteditable", "accesskey", "draggable", "dropzone" })
            {
                sanitizer.AllowedAttributes.Remove(attr);
            }

            // Remove CSS properties for positioning, animation and interaction
            foreach (string cssProperty in new[] {
                "position", "top", "bottom", "left", "right", "z-index", "pointer-events",
                "transform", "transform-origin", "transform-style",
                "animation", "animation-delay", "animation-direction", "animation-duration", "animation-fill-mode",
                "animation-iteration-count", "animation-name", "animation-play-state", "animation-timing-function",
                "transition", "transition-delay", "transition-duration", "transition-property", "transition-timing-function",
                "perspective", "perspective-origin", "backface-visibility", "filter", "content",
                "visibility", "cursor", "resize", "user-select"
            })
            {
                sanitizer.AllowedCssProperties.Remove(cssProperty);
            }

            // Sanitize known safe HTML to remove unknown/unsafe scripts
            html = sanitizer.Sanitize(html);


            // Restore the protected non-breaking spaces as "&nbsp;"
            html = html.Replace(NBSP_replacementString, "&nbsp;");


            // The sanitized markup goes into a new body, with the cleaned CSS as the only style
            // block when any remains.
            if (!string.IsNullOrEmpty(styles))
                html = "<html><head><style>" + styles + "</style></head><body>" + html + "</body></html>";
            else
                html = "<html><head></head><body>" + html + "</body></html>";

            // Reparsed so that the passes below work on nodes of the assembled document.
            var doc2 = new HtmlDocument();
            doc2.LoadHtml(html);


            //Now add redirect handling on <table><tr><td><p><a> (aka signature links)
            var signatureLinks = doc2.DocumentNode.SelectNodes("//table//tr//td//p//a");
            // Each step in the path is a descendant step, so anchors anywhere inside a paragraph
            // inside a table cell match; only those with a non-blank href get the onclick handler.
            if (signatureLinks != null)
            {
                foreach (var signatureNode in signatureLinks)
                {
                    if (signatureNode.Attributes["href"] != null && !String.IsNullOrWhiteSpace(signatureNode.Attributes["href"].Value.Trim()))
                    {
                        signatureNode.SetAttributeValue("onclick", "return false;");
                    }
                }
            }

            if (imageResolver != null)
            {
                // Every img is passed to the resolver, including ones without src, which arrive as
                // an empty string; the returned value always replaces src, and a non-empty id is
                // set as well.
                var imgNodes = doc2.DocumentNode.SelectNodes("//img");
                if (imgNodes != null)
                {
                    foreach (var imgNode in imgNodes)
                    {
                        string src = imgNode.GetAttributeValue("src", "");
                        string id;
                        string newSrc = imageResolver(imageResolverArg, src, out id);
                        imgNode.SetAttributeValue("src", newSrc);
                        if (!String.IsNullOrEmpty(id))
                            imgNode.SetAttributeValue("id", id);
                    }
                }
            }

            //Ensure that "truely" empty <p> tags are always handled correctly
            foreach (var node in doc2.DocumentNode.Descendants("p").ToList())
            {
                // Paragraphs with only whitespace text, no &nbsp; and no "br" substring in their
                // markup get &nbsp; in their deepest first element child; the list was copied with
                // ToList because setting InnerHtml changes the tree. Example: a p holding an empty
                // span becomes a p whose span holds &nbsp;.
                if (string.IsNullOrWhiteSpace(node.InnerText) && !node.InnerHtml.Contains("&nbsp;") && !node.InnerHtml.Contains("br"))
                {
                    var current = node;
                    while (current.FirstChild != null && current.FirstChild.NodeType == HtmlNodeType.Element)
                    {
                        current = current.FirstChild;
                    }
                    current.InnerHtml = "&nbsp;";
                }
            }

            // The document was wrapped in html and body above, so html/body is normally found; the
            // bare body path and the whole document are fallbacks.
            if (returnJustTheBody)
            {
                var bodyNode = doc2.DocumentNode.SelectSingleNode("html/body");
                if (bodyNode == null)
                {
                    bodyNode = doc2.DocumentNode.SelectSingleNode("body");
                }
                if (bodyNode != null)
                {
                    return bodyNode.InnerHtml;
                }
                else
                {
                    return doc2.DocumentNode.WriteTo();
                }
            }
            else
            {
                return doc2.DocumentNode.WriteTo();
            }
        }

        /// <summary>
        /// Null or empty input comes back unchanged. Escapes are decoded before the keyword filters
        /// run, so a disguised url(j\61vascript:x) turns into url(javascript:x) and is then
        /// removed.
        /// </summary>
        public static string SanitizeCss(string css)
        {
            if (string.IsNullOrEmpty(css))
            {
                return css;
            }

            // Remove HTML comment markers
            css = css.Replace("<!--", "").Replace("-->", "");

            // Remove CSS comments — handles multi-line too
            css = Regex.Replace(css, @"/\*[\s\S]*?\*/", "");

            // Hex Unicode: \75, \0075, \000075  → convert to actual character
            css = Regex.Replace(css, @"\\([0-9a-fA-F]{1,6})\s?", m =>
            {
                // Escapes outside 1 to 0x10FFFF, or in the surrogate range, are dropped; for
                // example \75 becomes "u" and \0 becomes nothing.
                if (int.TryParse(m.Groups[1].Value, System.Globalization.NumberStyles.HexNumber, null, out int codePoint) && codePoint > 0 && codePoint <= 0x10FFFF && (codePoint < 0xD800 || codePoint > 0xDFFF))
                {
                    return char.ConvertFromUtf32(codePoint);
                }
                return "";
            });

            // Backslash escapes: \l, \a, \ \
            // Run AFTER hex unicode is resolved, otherwise we'd destroy \75 before it's handled
            css = Regex.Replace(css, @"\\(.)", "$1");

            // Strip null characters
            css = css.Replace("\0", "");

            // expression()
            css = Regex.Replace(css, @"expression\s*\([^;]*;?", "/* removed */;", RegexOptions.IgnoreCase);

            // @import, @charset
            css = Regex.Replace(css, @"@import\s+[^;]+;?", "", RegexOptions.IgnoreCase);
            css = Regex.Replace(css, @"@charset\s+[^;]+;?", "", RegexOptions.IgnoreCase);

            // Dangerous URI handlers in url()
            css = Regex.Replace(css, @"url\s*\(\s*['""]?\s*javascript\s*:[^)]*\)", "", RegexOptions.IgnoreCase);
            css = Regex.Replace(css, @"url\s*\(\s*['""]?\s*vbscript\s*:[^)]*\)", "", RegexOptions.IgnoreCase);
            // data URLs are removed as well, so a style block cannot embed images or other content
            // inline.
            css = Regex.Replace(css, @"url\s*\(\s*['""]?\s*data\s*:[^)]*\)", "", RegexOptions.IgnoreCase);

            // behavior, -moz-binding
            css = Regex.Replace(css, @"-?(?:ms-)?behavior\s*:[^;]+;?", "", RegexOptions.IgnoreCase);
            css = Regex.Replace(css, @"-moz-binding\s*:[^;]+;?", "", RegexOptions.IgnoreCase);

            // IE filter properties enabling remote resource loading
            css = Regex.Replace(css, @"-ms-filter\s*:[^;]+;?", "", RegexOptions.IgnoreCase);
            // Only filter declarations containing progid are removed; plain filter values are left
            // here.
            css = Regex.Replace(css, @"filter\s*:\s*[^;]*progid[^;]*;?", "", RegexOptions.IgnoreCase);

            // Keep the result inside its style element: no raw "<" may remain
            css = css.Replace("<", "\\3C ");

            return css;

        }

        /// <summary>
        /// The style text is inserted into the head as given, without going through SanitizeCss.
        /// </summary>
        public static string ConvertToHtml(string text, string style)
        {
            var sb = new StringBuilder();
            sb.Append("<html><head><style> " + style + " </style></head><body>");
            sb.Append(ConvertToHtml(text));
            sb.Append(" </body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// Carriage returns are dropped and the text is encoded before markup is added, so only the
        /// div wrappers and &amp;nbsp; entities are real HTML. The split uses the encoded form of a
        /// newline, so it matches whatever the encoder produced. Each line becomes a div, and an
        /// empty line becomes a div holding &amp;nbsp; so it keeps its height: text a, an empty
        /// line, then b gives three divs.
        /// </summary>
        public static string ConvertToHtml(string text)
        {
            //sanitize the string first, this is a potential XSS security hole
            string sanitized = AntiXssClientProfile.HtmlEncode(text.Replace("\r", ""));
            string newLine = AntiXssClientProfile.HtmlEncode("\n");

            var lines = sanitized.Split(new string[] { newLine }, StringSplitOptions.None)
                                .Select(l => l.Length == 0 ? "<div>&nbsp;</div>" : "<div>" + l + "</div>");


            // Tabs become four non-breaking spaces; pairs of spaces left in the encoded text are
            // replaced pairwise, so three spaces become two &nbsp; and one plain space.
            return string.Join("\n", lines)
                    .Replace(AntiXssClientProfile.HtmlEncode("\t"), "&nbsp;&nbsp;&nbsp;&nbsp;")
                    .Replace("  ", @"&nbsp;&nbsp;");
        }

        /// <summary>
        /// With no html/body path in the parsed document, the insert is simply prefixed to the
        /// original string; otherwise it becomes the body's first content and the whole document is
        /// saved back to text.
        /// </summary>
        public static string InsertInTopOfBody(string htmlToInsert, string originalHtml)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(originalHtml);
            var bodyNode = doc.DocumentNode.SelectSingleNode("html/body");
            if (bodyNode == null)
            {
                //can't insert, just return combination of both
                return htmlToInsert + originalHtml;
            }
            else
            {
                bodyNode.InnerHtml = htmlToInsert + bodyNode.InnerHtml;
                var sw = new StringWriter();
                doc.Save(sw);
                sw.Flush();
                return sw.ToString();
            }
        }

        /// <summary>
        /// Fallback order: prepend to an existing head style, else append a new style to head, else
        /// prepend a style to body, else prefix the raw string. Prepending inside an existing style
        /// puts the original rules later, so they win over the inserted ones at equal specificity.
        /// </summary>
        public static string InsertStyle(string css, string originalHtml)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(originalHtml);
            var styleNode = doc.DocumentNode.SelectSingleNode("html/head/style");
            if (styleNode == null)
            {
                var headNode = doc.DocumentNode.SelectSingleNode("html/head");
                if (headNode == null)
                {
                    var bodyNode = doc.DocumentNode.SelectSingleNode("html/body");
                    if (bodyNode == null)
                    {
                        return "<style> " + css + " </style>" + originalHtml;
                    }
                    else
                    {
                        bodyNode.InnerHtml = "<style> " + css + " </style>" + bodyNode.InnerHtml;
                    }
                }
                else
                {
                    styleNode = HtmlNode.CreateNode("<style> " + css + " </style>");
                    headNode.AppendChild(styleNode);
                }
            }
            else
            {
                styleNode.InnerHtml = css + styleNode.InnerHtml;
            }

            var sw = new StringWriter();
            doc.Save(sw);
            sw.Flush();
            return sw.ToString();
        }

        /// <summary>
        /// Result of the conditional-comment removal below: the rewritten HTML, plus the
        /// concatenated text of every removed if-comment.
        /// </summary>
        public class RemovedOutlookSpecificHtmlResult
        {
            public string RemovedConditionalComments { get; set; }
            public string Html { get; set; }
        }

        /// <summary>
        /// Removes Outlook Specific HTML that would otherwise be lost by Hap or the HTMLSanitizer
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static RemovedOutlookSpecificHtmlResult RemoveOutlookSpecifcHtml(string html)
        {
            var result = new RemovedOutlookSpecificHtmlResult();
            result.RemovedConditionalComments = "";

            // The first pass replaces each if-comment up to its first closing marker, content
            // included, with a marker comment.
            result.Html = html;

            //first remove Outlook-specific conditional comments
            result.Html = Regex.Replace(result.Html, @"<!--\[if[\s\S]*?-->", (Match match) =>
            {
                result.RemovedConditionalComments += match.Value; //save the result for debugging
                return "<!-- Conditional comment removed by " + Branding.Current.ProductNameShort + "-->"; ;
            });
            // Downlevel-revealed blocks keep their inner content and lose only the if and endif
            // markers, which become plain comments; the first pass does not touch them because its
            // pattern needs a leading comment opener.
            result.Html = Regex.Replace(result.Html, @"<!\[if\ !vml]>([\s\S]*?)<!\[endif]>", (Match match) =>
            {
                return "<!-- Conditional VML switch removed by " + Branding.Current.ProductNameShort + "-->" +
                       match.Groups[1].Value +
                       "<!-- End conditional removal -->";
            });


            return result;
        }

        /// <summary>
        /// Maps an img src to its replacement; arg is the caller's imageResolverArg passed through
        /// unchanged, and a non-empty id is written to the image's id attribute.
        /// </summary>
        public delegate string ResolveInlineImageUrlDelegate(object arg, string src, out string id);
    }
}
