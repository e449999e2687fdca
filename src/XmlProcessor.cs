/*
 * Turns an XML document into HTML by applying the XSLT stylesheet named in its xml-stylesheet
 * processing instruction. Without a usable stylesheet, it returns the escaped raw XML inside a pre
 * block. The stylesheet path is resolved under the Resources folder next to the application. A
 * missing file is rewritten from an in-memory cache or downloaded from a fixed web path, and the
 * download also fills that cache. The search stops at the first instruction with a readable href,
 * and each step is reported through Logger to a TextBox and a log file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using quaterix;

public static class XmlProcessor
{
    private static string xsltBaseUrl = AppConfig.BaseUrl + "/global-velnolix-e-defter-okuyucu-web/";
    /// <summary>
    /// Keyed by the raw href text and shared by all calls. An entry is added only after a download
    /// has been written to disk, and entries are never removed.
    /// </summary>
    private static Dictionary<string, string> xsltCache = new Dictionary<string, string>();

    /// <summary>
    /// A failed download leaves the path set but the file missing, and the File.Exists check sends
    /// that case to the raw-XML fallback too. Errors from loading or running the stylesheet are not
    /// caught here.
    /// </summary>
    public static async Task<string> TransformXmlToHtml(string xmlContent, string xmlFilePath, TextBox logTextBox, string logFilePath)
    {
        Logger.Log("XML içeriği işleniyor...", logTextBox, logFilePath);

        string xsltFilePath = await GetXsltFilePath(xmlContent, xmlFilePath, logTextBox, logFilePath);

        if (xsltFilePath != null && File.Exists(xsltFilePath))
        {
            Logger.Log("XSLT dosyası bulundu: " + xsltFilePath, logTextBox, logFilePath);
            XslCompiledTransform xslt = new XslCompiledTransform();
            xslt.Load(xsltFilePath);

            // The string is parsed again because the scan consumed its own reader. Default
            // settings prohibit DTDs, so a document with one throws here even though the scan
            // accepted it.
            using (StringReader xmlReader = new StringReader(xmlContent))
            using (StringWriter htmlWriter = new StringWriter())
            using (XmlReader xr = XmlReader.Create(xmlReader))
            {
                xslt.Transform(xr, null, htmlWriter);
                return htmlWriter.ToString();
            }
        }
        else
        {
            Logger.Log("XSLT dosyası bulunamadı, XML ham haliyle görüntülenecek.", logTextBox, logFilePath);
            // SecurityElement.Escape replaces the five XML special characters, so markup in the
            // content shows as text.
            return "<pre style='white-space: pre-wrap; word-wrap: break-word;'>" + System.Security.SecurityElement.Escape(xmlContent) + "</pre>";
        }
    }

    private static async Task<string> GetXsltFilePath(string xmlContent, string xmlFilePath, TextBox logTextBox, string logFilePath)
    {
        Logger.Log("XSLT dosyası aranıyor...", logTextBox, logFilePath);

        string xsltFilePath = null;
        string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        // The root is normalized once, so the containment test compares two full paths.
        string resourceRoot = Path.GetFullPath(Path.Combine(baseDirectory, "Resources"));

        try
        {
            // DTDs are parsed so that documents declaring one can still be scanned. The null
            // resolver stops external entities and DTD files from being fetched.
            using (StringReader sr = new StringReader(xmlContent))
            using (XmlReader xr = XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }))
            {
                while (xr.Read())
                {
                    if (xr.NodeType == XmlNodeType.ProcessingInstruction && xr.Name == "xml-stylesheet")
                    {
                        Logger.Log("XML-stylesheet yönergesi bulundu.", logTextBox, logFilePath);

                        string pi = xr.Value;
                        Logger.Log("İşleme yönergesinin içeriği: " + pi, logTextBox, logFilePath);

                        string href = ExtractHref(pi);

                        if (!string.IsNullOrEmpty(href))
                        {
                            // Normalizing after combining collapses segments such as .., so
                            // ../x.xsl lands outside the root and is rejected below. An absolute
                            // href replaces the root in Path.Combine and is rejected the same way.
                            xsltFilePath = Path.GetFullPath(Path.Combine(resourceRoot, href));
                            if (!IsUnderDirectory(xsltFilePath, resourceRoot))
                            {
                                Logger.Log("XML-stylesheet href Resources klasörünün dışını gösteriyor: " + href, logTextBox, logFilePath);
                                xsltFilePath = null;
                                break;
                            }
                            Logger.Log("XML-stylesheet href bulundu: " + href + ", XSLT dosyası yolu: " + xsltFilePath, logTextBox, logFilePath);

                            if (File.Exists(xsltFilePath))
                            {
                                break;
                            }
                            else if (xsltCache.ContainsKey(href))
                            {
                                Logger.Log("XSLT dosyası bellekte bulundu: " + href, logTextBox, logFilePath);
                                string resourceDirectory = Path.Combine(baseDirectory, "Resources");
                                if (!Directory.Exists(resourceDirectory))
                                {
                                    Directory.CreateDirectory(resourceDirectory);
                                }
                                File.WriteAllText(xsltFilePath, xsltCache[href]);
                                break;
                            }
                            else
                            {
                                Logger.Log("XSLT dosyası yerel olarak bulunamadı: " + xsltFilePath, logTextBox, logFilePath);
                                Logger.Log("XSLT dosyası web adresinden indiriliyor: " + xsltBaseUrl + href, logTextBox, logFilePath);
                                await DownloadXsltFile(href, xsltFilePath, logTextBox, logFilePath);
                                break;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // A parse error ends the scan, but any path already resolved is still returned.
            Logger.Log("XML işlenirken hata oluştu: " + ex.Message, logTextBox, logFilePath);
        }

        if (xsltFilePath == null)
        {
            Logger.Log("XML-stylesheet yönergesi bulunamadı.", logTextBox, logFilePath);
        }

        return xsltFilePath;
    }

    /// <summary>
    /// Adding a separator before the prefix test stops a sibling such as ResourcesOld from matching
    /// Resources. Case is ignored, and the root itself does not count as inside.
    /// </summary>
    private static bool IsUnderDirectory(string path, string directory)
    {
        string root = directory.EndsWith(Path.DirectorySeparatorChar.ToString()) ? directory : directory + Path.DirectorySeparatorChar;
        return path.StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Plain text search that accepts only double quotes. For type="text/xsl" href="s.xsl", the
    /// start index falls just past the opening quote and the next quote ends it, giving s.xsl.
    /// Single-quoted forms and an unclosed quote return null.
    /// </summary>
    private static string ExtractHref(string value)
    {
        string hrefPrefix = "href=\"";
        int hrefIndex = value.IndexOf(hrefPrefix);
        if (hrefIndex != -1)
        {
            int startIndex = hrefIndex + hrefPrefix.Length;
            int endIndex = value.IndexOf("\"", startIndex);
            if (endIndex != -1)
            {
                return value.Substring(startIndex, endIndex - startIndex);
            }
        }
        return null;
    }

    /// <summary>
    /// Any failure is only logged. The cache is updated after the file is written, so a failed
    /// write leaves it unchanged, and the caller then falls back to raw XML.
    /// </summary>
    private static async Task DownloadXsltFile(string href, string xsltFilePath, TextBox logTextBox, string logFilePath)
    {
        using (HttpClient client = new HttpClient())
        {
            try
            {
                HttpResponseMessage response = await client.GetAsync(xsltBaseUrl + href);
                response.EnsureSuccessStatusCode();
                string xsltContent = await response.Content.ReadAsStringAsync();
                Directory.CreateDirectory(Path.GetDirectoryName(xsltFilePath));
                File.WriteAllText(xsltFilePath, xsltContent);
                xsltCache[href] = xsltContent;
                Logger.Log("XSLT dosyası indirildi ve kaydedildi: " + xsltFilePath, logTextBox, logFilePath);
            }
            catch (Exception ex)
            {
                Logger.Log("XSLT dosyası indirilemedi: " + ex.Message, logTextBox, logFilePath);
            }
        }
    }
}
