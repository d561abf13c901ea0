/*
 * Turns a placemark's styleUrl into an icon path and scale values. It follows the StyleMap's
 * "normal" pair to the referenced Style, then reads that Style's IconStyle and LabelStyle into the
 * caller's ref variables. Any value it does not find leaves the caller's default untouched.
 */
using System.Globalization;
using System.Xml;

static class StyleApplier
{
    public static void ExtractStyleInfo(
        string styleUrl,
        XmlNode placemarkNode,
        ref string spritePath,
        ref float spriteScaleSize,
        ref float labelScaleSize,
        XmlNamespaceManager nsmgr)
    {
        // Only a leading '#' is removed, so the id is looked up inside this same document.
        string styleId = styleUrl.TrimStart('#');

        // Lookup goes only through a StyleMap. If the id names a Style directly, no StyleMap
        // matches and the ref values stay as passed in.
        XmlNode styleMapNode =
            placemarkNode.OwnerDocument.SelectSingleNode($"//kml:StyleMap[@id={XPathLiteral(styleId)}]", nsmgr);
        if (styleMapNode != null)
        {
            string normalStyle = styleMapNode.SelectSingleNode("kml:Pair[kml:key='normal']/kml:styleUrl", nsmgr)
                ?.InnerText.TrimStart('#');
            if (!string.IsNullOrEmpty(normalStyle))
            {
                XmlNode styleNode =
                    placemarkNode.OwnerDocument.SelectSingleNode($"//kml:Style[@id={XPathLiteral(normalStyle)}]", nsmgr);
                if (styleNode != null)
                {
                    ApplyStyleAttributes(styleNode, ref spritePath, ref spriteScaleSize, ref labelScaleSize, nsmgr);
                }
            }
        }
    }

    /// <summary>
    /// XPath 1.0 literals have no escape character, so the value is wrapped in single quotes if it
    /// can be, else in double quotes, else split into a concat. For example, a'b"c becomes
    /// concat('a',"'",'b"c').
    /// </summary>
    private static string XPathLiteral(string value)
    {
        if (!value.Contains("'"))
            return "'" + value + "'";
        if (!value.Contains("\""))
            return "\"" + value + "\"";
        return "concat('" + value.Replace("'", "',\"'\",'") + "')";
    }

    private static void ApplyStyleAttributes(
        XmlNode styleNode,
        ref string spritePath,
        ref float spriteScaleSize,
        ref float labelScaleSize,
        XmlNamespaceManager nsmgr)
    {
        XmlNode iconStyle = styleNode.SelectSingleNode("kml:IconStyle", nsmgr);
        if (iconStyle != null)
        {
            XmlNode scaleNode = iconStyle.SelectSingleNode("kml:scale", nsmgr);
            if (scaleNode != null)
                spriteScaleSize = float.Parse(scaleNode.InnerText, CultureInfo.InvariantCulture);

            XmlNode iconNode = iconStyle.SelectSingleNode("kml:Icon/kml:href", nsmgr);
            if (iconNode != null)
                spritePath = iconNode.InnerText;
        }

        // The label scale is read independently of IconStyle, so a style with only a LabelStyle
        // still sets labelScaleSize.
        XmlNode labelStyle = styleNode.SelectSingleNode("kml:LabelStyle/kml:scale", nsmgr);
        if (labelStyle != null)
            labelScaleSize = float.Parse(labelStyle.InnerText, CultureInfo.InvariantCulture);
    }
}
