<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/RESTEST">
    <html><body>
      <h1>Test <xsl:value-of select="TEST"/> : <xsl:value-of select="LIBTEST"/></h1>
      <table border="1">
        <tr><th>Séjour</th><th>N° administratif</th><th>Naissance</th><th>Sexe</th><th>UM</th><th>GHM</th><th>DP</th><th>DAS</th><th>Actes</th></tr>
        <xsl:for-each select="NUMRSS/RUM">
          <tr><td><xsl:value-of select="../SEJOUR"/></td><td><xsl:value-of select="../NUMADMIN"/></td><td><xsl:value-of select="../DATNAISS"/></td>
            <td><xsl:value-of select="../SEXE"/></td><td><xsl:value-of select="UM"/></td><td><xsl:value-of select="GRP"/></td>
            <td><xsl:value-of select="DP"/></td>
            <td><xsl:for-each select="DAS"><xsl:value-of select="."/><br/></xsl:for-each></td>
            <td><xsl:for-each select="ACTE"><xsl:value-of select="."/><br/></xsl:for-each></td></tr>
        </xsl:for-each>
      </table>
    </body></html>
  </xsl:template>
</xsl:stylesheet>
