<?xml version="1.0" encoding="utf-8"?>
<!-- Process Manager: the stored XPDL (PACKAGEDEFINITION/XPDLFILE/Package, written by Set_PackageXSLT.xslt) in the
     shape the Process Manager and its callers read, the reverse of Set_PackageXSLT:
     Package becomes PACKAGEDEFINITION/PACKAGE with the definition's PACKAGEDEFINITIONID and PACKAGENAME,
     WorkflowProcesses becomes WORKFLOWPROCESSES, and WorkflowProcess becomes WORKFLOWPROCESS whose Id, Name and
     CurrentVersion attributes become WORKFLOWPROCESSID, PROCESSNAME and CURRENTVERSION. The rest is copied. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8"/>

  <xsl:template match="Package">
    <PACKAGEDEFINITION>
      <PACKAGE>
        <PACKAGEDEFINITIONID><xsl:value-of select="../../PACKAGEDEFINITIONID"/></PACKAGEDEFINITIONID>
        <PACKAGENAME><xsl:value-of select="../../PACKAGENAME"/></PACKAGENAME>
        <xsl:apply-templates select="node()"/>
      </PACKAGE>
    </PACKAGEDEFINITION>
  </xsl:template>

  <xsl:template match="WorkflowProcesses">
    <WORKFLOWPROCESSES>
      <xsl:apply-templates select="node()"/>
    </WORKFLOWPROCESSES>
  </xsl:template>

  <xsl:template match="WorkflowProcess">
    <WORKFLOWPROCESS>
      <WORKFLOWPROCESSID><xsl:value-of select="@Id"/></WORKFLOWPROCESSID>
      <PROCESSNAME><xsl:value-of select="@Name"/></PROCESSNAME>
      <CURRENTVERSION><xsl:value-of select="@CurrentVersion"/></CURRENTVERSION>
      <xsl:apply-templates select="node()"/>
    </WORKFLOWPROCESS>
  </xsl:template>

  <xsl:template match="node()">
    <xsl:copy-of select="."/>
  </xsl:template>
</xsl:stylesheet>
