<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/KITREF">
    <html><body>
      <h1>Kit de références <xsl:value-of select="@nom"/></h1>
      <table border="1">
        <tr><th>Table</th><th>Lignes</th></tr>
        <xsl:for-each select="TABLE">
          <tr><td><xsl:value-of select="@nom"/></td><td><xsl:value-of select="@lignes"/></td></tr>
        </xsl:for-each>
      </table>
    </body></html>
  </xsl:template>
</xsl:stylesheet>
