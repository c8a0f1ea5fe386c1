<?xml version="1.0" encoding="utf-8"?>
<!-- Turns an EvnoLia workflow (XAML) into an HTML page: each activity with its attributes; child workflows link to their own page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:template match="/">
    <html>
      <body>
        <h1><xsl:value-of select="/*/@x:Class" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml" /></h1>
        <ul><xsl:apply-templates select="/*/*" /></ul>
      </body>
    </html>
  </xsl:template>
  <xsl:template match="*">
    <li>
      <b><xsl:value-of select="local-name()" /></b>
      <xsl:for-each select="@*">
        <xsl:text> </xsl:text><xsl:value-of select="local-name()" />=<xsl:value-of select="." />
      </xsl:for-each>
      <xsl:if test="local-name() = 'InvokeChildWorkflow' and @WorkflowName != '{x:Null}'">
        <xsl:text> </xsl:text><a href="{substring-before(@WorkflowName, '.xaml')}.html"><xsl:value-of select="@WorkflowName" /></a>
      </xsl:if>
      <xsl:if test="*"><ul><xsl:apply-templates select="*" /></ul></xsl:if>
    </li>
  </xsl:template>
</xsl:stylesheet>
