<?xml version="1.0" encoding="utf-8"?>
<!-- The stylesheet with which DictionaryController turns the articles of a local dictionary into the HTML page the
     dictionary window shows. Input: <OBV2 id="ddo"> and the articles read from the dictionary file,
     <article aid="..."><hw>headword</hw><hom>homograph</hom>?<pos>word class</pos><infl>inflections</infl>?<def>meaning</def></article>.
     noRead carries ArticleSettings.ReadAloud: the read-aloud button calls the page's webReader (ArticleContentModifier). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:param name="searchLemma"/>
  <xsl:param name="noRead" select="true()"/>
  <xsl:param name="webInfl" select="true()"/>
  <xsl:param name="webMean" select="true()"/>

  <xsl:template match="/OBV2">
    <html>
      <head>
        <meta charset="utf-8"/>
        <title><xsl:value-of select="$searchLemma"/></title>
      </head>
      <body>
        <xsl:for-each select="article">
          <div class="article">
            <h1><xsl:value-of select="hw"/><xsl:if test="hom"><sup><xsl:value-of select="hom"/></sup></xsl:if></h1>
            <xsl:if test="$noRead">
              <button onclick="webReader.webReaderRead('{hw}', 'WORD')">&#128266;</button>
            </xsl:if>
            <div class="pos"><xsl:value-of select="pos"/></div>
            <xsl:if test="$webInfl and infl">
              <div class="inflections"><xsl:value-of select="infl"/></div>
            </xsl:if>
            <xsl:if test="$webMean">
              <div class="meaning"><xsl:value-of select="def"/></div>
            </xsl:if>
          </div>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
