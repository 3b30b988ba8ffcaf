<?xml version="1.0" encoding="utf-8"?>
<!-- Turns an RSS 2.0 feed into the HTML fragment that RssLoader shows. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/rss/channel">
    <h3><xsl:value-of select="title" /></h3>
    <xsl:for-each select="item">
      <p><a href="{link}"><xsl:value-of select="title" /></a><br /><xsl:value-of select="description" /></p>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
