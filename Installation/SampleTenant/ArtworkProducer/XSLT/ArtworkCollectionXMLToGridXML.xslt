<?xml version="1.0" encoding="utf-8"?>
<!-- The rows of the batch artwork grid (008 ArtworkProducerFacade.GenerateGridXMLFromArtworkCollectionXML) from an artwork
     collection (ARTWORKCOLLECTION/ARTWORK[@RowID] with ARTWORKNAME, ARTWORKDESCRIPTION, WIDTH, HEIGHT, FORMATID and the
     tags ALTE_<id>, ALGE_<id>, each with ACTUALVALUE, DISPLAYVALUE and, when read-only, HTMLVALUE): one ARTWORK a row,
     each field named as the grid configuration's datafield (level type ARTWORK, value $<field>) and holding the cell's
     text: the tag's HTMLVALUE, else its DISPLAYVALUE, else the field's value. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/ARTWORKCOLLECTION">
    <ARTWORKCOLLECTION>
      <xsl:for-each select="ARTWORK">
        <ARTWORK>
          <xsl:copy-of select="@RowID" />
          <xsl:for-each select="*">
            <xsl:copy>
              <xsl:copy-of select="@InvalidData" />
              <xsl:choose>
                <xsl:when test="HTMLVALUE"><xsl:value-of select="HTMLVALUE" /></xsl:when>
                <xsl:when test="DISPLAYVALUE"><xsl:value-of select="DISPLAYVALUE" /></xsl:when>
                <xsl:otherwise><xsl:value-of select="." /></xsl:otherwise>
              </xsl:choose>
            </xsl:copy>
          </xsl:for-each>
        </ARTWORK>
      </xsl:for-each>
    </ARTWORKCOLLECTION>
  </xsl:template>
</xsl:stylesheet>
