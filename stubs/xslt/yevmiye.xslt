<?xml version="1.0" encoding="UTF-8"?>
<!-- Sample stylesheet served by the web-service stand-in: renders the sample e-ledger as a table. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="UTF-8"/>
  <xsl:template match="/defter">
    <html>
      <body>
        <h2>Yevmiye Defteri - <xsl:value-of select="baslik/unvan"/> (<xsl:value-of select="baslik/donem"/>)</h2>
        <table border="1">
          <tr><th>Tarih</th><th>Hesap</th><th>Açıklama</th><th>Borç</th><th>Alacak</th></tr>
          <xsl:for-each select="kayit">
            <tr>
              <td><xsl:value-of select="tarih"/></td>
              <td><xsl:value-of select="hesap"/></td>
              <td><xsl:value-of select="aciklama"/></td>
              <td><xsl:value-of select="borc"/></td>
              <td><xsl:value-of select="alacak"/></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
