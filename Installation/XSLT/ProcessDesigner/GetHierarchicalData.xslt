<?xml version="1.0" encoding="utf-8"?>
<!-- Process Manager (NSearch): turns an association XML into the object manager's SEARCH.
     The root element names the target entity (Type='TARGETENTITY', TargetEntityType ENTITY or FACET,
     GetAllFacets TRUE or FALSE); a child with Type='RELATION' is a RELATIONSHIP of that name, any other
     child a field to select. An element without fields selects all of its fields. NSearch adds the
     FILTERLIST (GetHierarchicalFilter.xslt) under TARGETENTITY. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8"/>

  <xsl:template match="/*">
    <SEARCH>
      <TARGETOBJECT><xsl:value-of select="name()"/></TARGETOBJECT>
      <TARGETOBJECTTYPE>
        <xsl:choose>
          <xsl:when test="@TargetEntityType"><xsl:value-of select="@TargetEntityType"/></xsl:when>
          <xsl:otherwise>ENTITY</xsl:otherwise>
        </xsl:choose>
      </TARGETOBJECTTYPE>
      <SEARCHALLFACETS>
        <xsl:choose>
          <xsl:when test="translate(@GetAllFacets, 'true', 'TRUE') = 'TRUE'">TRUE</xsl:when>
          <xsl:otherwise>FALSE</xsl:otherwise>
        </xsl:choose>
      </SEARCHALLFACETS>
      <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
      <TARGETENTITY>
        <PRIVILEGENAME>READ</PRIVILEGENAME>
        <xsl:call-template name="Scope"/>
      </TARGETENTITY>
    </SEARCH>
  </xsl:template>

  <!-- The SELECTLIST and nested RELATIONSHIPs of the current element. -->
  <xsl:template name="Scope">
    <xsl:if test="*[not(translate(@Type, 'relation', 'RELATION') = 'RELATION')]">
      <SELECTLIST>
        <xsl:for-each select="*[not(translate(@Type, 'relation', 'RELATION') = 'RELATION')]">
          <EXPRESSION>
            <FIELDNAME>
              <xsl:copy-of select="@FileRequired"/>
              <xsl:value-of select="name()"/>
            </FIELDNAME>
            <ALIAS><xsl:value-of select="name()"/></ALIAS>
          </EXPRESSION>
        </xsl:for-each>
      </SELECTLIST>
    </xsl:if>
    <xsl:for-each select="*[translate(@Type, 'relation', 'RELATION') = 'RELATION']">
      <RELATIONSHIP NAME="{name()}">
        <xsl:copy-of select="@HIERARCHY"/>
        <xsl:call-template name="Scope"/>
      </RELATIONSHIP>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
