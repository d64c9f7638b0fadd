<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/DALIA">
    <html><body>
      <h1>DALIA - résultats DATIM</h1>
      <p>FINESS <xsl:value-of select="PARAMTRAIT/@finess"/>, <xsl:value-of select="PARAMTRAIT/@trimlib"/>
        <xsl:text> </xsl:text><xsl:value-of select="PARAMTRAIT/@annee"/>, <xsl:value-of select="PARAMTRAIT/@catetab"/>
        (<xsl:value-of select="PARAMTRAIT/@date"/><xsl:text> </xsl:text><xsl:value-of select="PARAMTRAIT/@heure"/>)</p>
      <table border="1">
        <tr><th>Test</th><th>Libellé</th><th>RSA</th><th>Valeur</th><th>Score</th><th>Alerte</th></tr>
        <xsl:for-each select="*/RESDATIM">
          <tr><td><xsl:value-of select="TEST"/></td><td><xsl:value-of select="LIBTEST"/></td><td><xsl:value-of select="NBRSA"/></td>
            <td><xsl:value-of select="VALEUR"/></td><td><xsl:value-of select="SCORE"/></td><td><xsl:value-of select="ALERTE"/></td></tr>
        </xsl:for-each>
      </table>
      <p>Score Q1 : <xsl:value-of select="SCORES/Q1"/> - Score Q2 : <xsl:value-of select="SCORES/Q2"/></p>
    </body></html>
  </xsl:template>
</xsl:stylesheet>
