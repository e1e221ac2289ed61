<?xml version="1.0" encoding="utf-8"?>
<!-- Process Manager (NSearch): turns a FILTERLIST of FILTER (FIELDNAME, OPERATOR, FIELDVALUE, NAVIGATIONPATH
     "ENTITY" or "ENTITY.RELATIONSHIP", ISCASESENSITIVE YES/NO) into the object manager's FILTERLIST, the filters
     numbered in their order (FILTERID); a filter on a relationship names it (RELATIONSHIPNAME). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8"/>

  <xsl:template match="/FILTERLIST">
    <FILTERLIST>
      <xsl:for-each select="FILTER">
        <FILTER>
          <EXPRESSION><xsl:value-of select="FIELDNAME"/></EXPRESSION>
          <OPERATOR><xsl:value-of select="OPERATOR"/></OPERATOR>
          <EXPRESSIONVALUE><xsl:value-of select="FIELDVALUE"/></EXPRESSIONVALUE>
          <ISCASESENSITIVE>
            <xsl:choose>
              <xsl:when test="translate(ISCASESENSITIVE, 'yestru', 'YESTRU') = 'YES' or translate(ISCASESENSITIVE, 'yestru', 'YESTRU') = 'TRUE'">True</xsl:when>
              <xsl:otherwise>False</xsl:otherwise>
            </xsl:choose>
          </ISCASESENSITIVE>
          <FILTERID><xsl:value-of select="position()"/></FILTERID>
          <xsl:if test="contains(NAVIGATIONPATH, '.')">
            <RELATIONSHIPNAME>
              <xsl:call-template name="LastStep">
                <xsl:with-param name="Path" select="NAVIGATIONPATH"/>
              </xsl:call-template>
            </RELATIONSHIPNAME>
          </xsl:if>
        </FILTER>
      </xsl:for-each>
    </FILTERLIST>
  </xsl:template>

  <!-- The part of a dotted path after its last dot. -->
  <xsl:template name="LastStep">
    <xsl:param name="Path"/>
    <xsl:choose>
      <xsl:when test="contains($Path, '.')">
        <xsl:call-template name="LastStep">
          <xsl:with-param name="Path" select="substring-after($Path, '.')"/>
        </xsl:call-template>
      </xsl:when>
      <xsl:otherwise><xsl:value-of select="$Path"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
