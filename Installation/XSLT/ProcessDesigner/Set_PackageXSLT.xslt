<?xml version="1.0" encoding="utf-8"?>
<!-- Process Manager: a package as callers give it (PACKAGEDEFINITION/XPDLFILE/PACKAGE) in the stored XPDL form, the
     reverse of Get_PackageXSLT.xslt: PACKAGE becomes Package (its PACKAGEDEFINITIONID and PACKAGENAME stay on the
     PACKAGEDEFINITION), WORKFLOWPROCESSES becomes WorkflowProcesses, and WORKFLOWPROCESS becomes WorkflowProcess
     whose WORKFLOWPROCESSID, PROCESSNAME and CURRENTVERSION become the Id, Name and CurrentVersion attributes
     (CurrentVersion 'Yes' when not given). The rest is copied. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8"/>

  <xsl:template match="PACKAGE">
    <Package>
      <xsl:apply-templates select="node()[not(self::PACKAGEDEFINITIONID or self::PACKAGENAME)]"/>
    </Package>
  </xsl:template>

  <xsl:template match="WORKFLOWPROCESSES">
    <WorkflowProcesses>
      <xsl:apply-templates select="node()"/>
    </WorkflowProcesses>
  </xsl:template>

  <xsl:template match="WORKFLOWPROCESS">
    <WorkflowProcess Id="{WORKFLOWPROCESSID}" Name="{PROCESSNAME}">
      <xsl:attribute name="CurrentVersion">
        <xsl:choose>
          <xsl:when test="normalize-space(CURRENTVERSION) != ''"><xsl:value-of select="CURRENTVERSION"/></xsl:when>
          <xsl:otherwise>Yes</xsl:otherwise>
        </xsl:choose>
      </xsl:attribute>
      <xsl:apply-templates select="node()[not(self::WORKFLOWPROCESSID or self::PROCESSNAME or self::CURRENTVERSION)]"/>
    </WorkflowProcess>
  </xsl:template>

  <xsl:template match="node()">
    <xsl:copy-of select="."/>
  </xsl:template>
</xsl:stylesheet>
