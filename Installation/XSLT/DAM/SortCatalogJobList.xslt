<?xml version="1.0" encoding="utf-8"?>
<!-- The catalog jobs that 013 Cataloger.GetNewCatalogerJobs gathers from every tenant, in the order they were made
     (CATALOGJOBID ascending), for the cataloger service (011 JobProcessor). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes"/>
  <xsl:template match="/CATALOGJOBCOLLECTION">
    <CATALOGJOBCOLLECTION>
      <xsl:for-each select="CATALOGJOB">
        <xsl:sort select="CATALOGJOBID" data-type="number" order="ascending"/>
        <xsl:copy-of select="."/>
      </xsl:for-each>
    </CATALOGJOBCOLLECTION>
  </xsl:template>
</xsl:stylesheet>
