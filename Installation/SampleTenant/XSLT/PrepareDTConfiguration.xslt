<?xml version="1.0" encoding="utf-8"?>
<!-- Data transfer (004 DataTransfer): prepares the DATATRANSFERCONFIGURATION of a DATATRANSFERCONFIG's CONFIGXML
     before it is read (by its NAME: SOURCE with its SEARCH and ALSEARCHFILTERs, DESTINATION with its SEARCH and
     LAYOUT of ALDATAPLACEHOLDERs). This tenant stores its configurations in that form, so they are copied as they are. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" encoding="utf-8"/>

  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
