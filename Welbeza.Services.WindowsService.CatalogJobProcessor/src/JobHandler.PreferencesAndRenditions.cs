/*
 * Loads the cataloging preferences for a job and makes preview and thumbnail renditions of an
 * asset, using either a native or a managed media processor. GetUserPreferences fills the catalog
 * context's preference object from the user's stored preferences. If those are missing it uses the
 * tenant preferences XML, and if that is empty it uses fixed defaults. FillUserPreferences copies
 * those values into a per-thread context and keeps preview and thumbnail dimensions only when they
 * are in range. GenerateAssetPreview and GenerateAssetThumbnail read the thread context to build
 * output paths under the job folder and drive the processor; the thumbnail step can read
 * PreviewFilePath, which the preview step sets. Failures go to LogError with the shared
 * strdict_AdditionalInfo dictionary, and each method returns success as a bool.
 */
using System;

namespace Welbeza.Services.WindowsService.CatalogJobProcessor
{
internal partial class JobHandler
{
#region PRIVATE METHODS

 /// <summary>
 /// Fills CatalogerContextObj.UserPreferencesObj with nine preview and thumbnail settings and may
 /// also set the handler's UserNotificationPref. Settings come from the first of three sources that
 /// exists: the user's CATALOGERPREFERENCES node, then TenantCatalogingPreferencesXML, then
 /// hard-coded defaults. Returns false when the service call does not yield preference XML or when
 /// any step throws. In both failure cases the preference object may be left partly or wholly
 /// unchanged.
 /// </summary>
 private bool GetUserPreferences(Welbeza.Services.WindowsService.CatalogerHelper.CatalogerContext CatalogerContextObj)
 {
  string XMLError = null;
  System.Xml.XmlDocument XMLObj = null;
  System.Xml.XmlNode UserCATPreferencesNode = null;
  string _Result = null;
  System.Text.StringBuilder _strbErrorDescription = null;
  System.Xml.XPath.XPathDocument CatalogerSettingsXPathDocument = null;
  System.Xml.XPath.XPathNavigator CatalogerSettingsXPathNavigator = null;
  System.Xml.XPath.XPathNavigator UserPrefXPathNavigator = null;
  bool Result;

  try
  {
   // Created first inside the try so that the catch block below can append to it.
   _strbErrorDescription = new System.Text.StringBuilder();

   // Call the Web Service Interface to get the User Preferences
   _Result = this.DAMWSObj.GetUserCatalogerPreferences(ref XMLError);
   // The preferences document comes back through the ref XMLError argument, not through the return
   // value. A null return together with non-empty XMLError is the only path that goes on to parse
   // preferences; every other outcome goes to the failure branch at the bottom.
   if (_Result == null && XMLError.Length > 0)
   {
    XMLObj = new System.Xml.XmlDocument();
    // With no resolver, LoadXml does not fetch external entities or DTDs that the returned text
    // refers to.
    XMLObj.XmlResolver = null;
    XMLObj.LoadXml(XMLError);

    // The path starts with //, so the first matching CATALOGERPREFERENCES element anywhere in the
    // returned document is used. A null result means the user has no stored cataloger preferences,
    // and the tenant fallback below is taken instead.
    UserCATPreferencesNode = XMLObj.SelectSingleNode("//USER_DAMPERSONALISATION/USERDAMPERSONALIZATION/CONFIGURATIONXML/APPLICATIONSETTINGS/CATALOGERPREFERENCES");

    // In this branch each absent element falls back to its default. A present element goes
    // straight to Convert.ToInt32, so empty or non-numeric text throws FormatException and ends in
    // the catch block with a false return.
    if (UserCATPreferencesNode != null)
    {
     // Example: with no PREVIEWHEIGHT element the height becomes MAX_HT_ATTRIBUTE; with
     // <PREVIEWHEIGHT>600</PREVIEWHEIGHT> it becomes 600.
     if (UserCATPreferencesNode.SelectSingleNode("PREVIEWHEIGHT") != null)
      CatalogerContextObj.UserPreferencesObj.PreviewHeight = Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("PREVIEWHEIGHT").InnerText);
     else
      CatalogerContextObj.UserPreferencesObj.PreviewHeight = MAX_HT_ATTRIBUTE;
    
     if (UserCATPreferencesNode.SelectSingleNode("PREVIEWWIDTH") != null)
      CatalogerContextObj.UserPreferencesObj.PreviewWidth = Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("PREVIEWWIDTH").InnerText);
     else
      CatalogerContextObj.UserPreferencesObj.PreviewWidth = MAX_WT_ATTRIBUTE;
    
     // Depth and DPI default to 24 and 72 here and in the tenant and no-tenant branches below, so
     // all three sources agree when a value is missing.
     if (UserCATPreferencesNode.SelectSingleNode("PREVIEWDEPTH") != null)
      CatalogerContextObj.UserPreferencesObj.PreviewDepth = Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("PREVIEWDEPTH").InnerText);
     else
      CatalogerContextObj.UserPreferencesObj.PreviewDepth = 24;
    
     if (UserCATPreferencesNode.SelectSingleNode("PREVIEWDPI") != null)
      CatalogerContextObj.UserPreferencesObj.PreviewDPI = Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("PREVIEWDPI").InnerText);
     else
      CatalogerContextObj.UserPreferencesObj.PreviewDPI = 72;

     // Both thumbnail sides default to 125 and the quality defaults to 75. These are the same
     // fallbacks used in the tenant branch.
     if (UserCATPreferencesNode.SelectSingleNode("THUMBNAILHEIGHT") != null)
      CatalogerContextObj.UserPreferencesObj.ThumbnailHeight = Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("THUMBNAILHEIGHT").InnerText);
     else
      CatalogerContextObj.UserPreferencesObj.ThumbnailHeight = 125;
    
     if (UserCATPreferencesNode.SelectSingleNode("THUMBNAILWIDTH") != null)
      CatalogerContextObj.UserPreferencesObj.ThumbnailWidth = Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("THUMBNAILWIDTH").InnerText);
     else
      CatalogerContextObj.UserPreferencesObj.ThumbnailWidth = 125;
    
     if (UserCATPreferencesNode.SelectSingleNode("THUMBNAILDEPTH") != null)
      CatalogerContextObj.UserPreferencesObj.ThumbnailDepth = Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("THUMBNAILDEPTH").InnerText);
     else
      CatalogerContextObj.UserPreferencesObj.ThumbnailDepth = 24;
    
     if (UserCATPreferencesNode.SelectSingleNode("THUMBNAILQUALITY") != null)
      CatalogerContextObj.UserPreferencesObj.ThumbnailQuality = Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("THUMBNAILQUALITY").InnerText);
     else
      CatalogerContextObj.UserPreferencesObj.ThumbnailQuality = 75;
    
     if (UserCATPreferencesNode.SelectSingleNode("THUMBNAILDPI") != null)
      CatalogerContextObj.UserPreferencesObj.ThumbnailDPI = Convert.ToInt32(UserCATPreferencesNode.SelectSingleNode("THUMBNAILDPI").InnerText);
     else
      CatalogerContextObj.UserPreferencesObj.ThumbnailDPI = 72;
    
     // The notification settings go on the handler itself, not on the catalog context. They are
     // read only from the user node; the tenant branch leaves them untouched. When
     // EMAILNOTIFICATION is absent the current SendMailSettings value is kept.
     if (UserCATPreferencesNode.SelectSingleNode("EMAILNOTIFICATION") != null)
     {
      // The match is exact and case-sensitive. For example, "always" or "OnError" does not match
      // and falls to the default case, which sets NEVER.
      switch (UserCATPreferencesNode.SelectSingleNode("EMAILNOTIFICATION").InnerText)
      {
       case "NEVER":
        this.UserNotificationPref.SendMailSettings = Welbeza.Services.WindowsService.CatalogerHelper.MailSettings.NEVER;
        break;
        
       case "ALWAYS":
        this.UserNotificationPref.SendMailSettings = Welbeza.Services.WindowsService.CatalogerHelper.MailSettings.ALWAYS;
        break;
        
       case "ONERROR":
        this.UserNotificationPref.SendMailSettings = Welbeza.Services.WindowsService.CatalogerHelper.MailSettings.ONERROR;
        break;
        
       default:
        this.UserNotificationPref.SendMailSettings = Welbeza.Services.WindowsService.CatalogerHelper.MailSettings.NEVER;
        break;
      }
     }
     
     // The address text is copied exactly as it appears in the element, with no trimming or
     // checks.
     if (UserCATPreferencesNode.SelectSingleNode("EMAILADDRESS") != null)
     {
      this.UserNotificationPref.SendMailTo = UserCATPreferencesNode.SelectSingleNode("EMAILADDRESS").InnerText;
     }
    }
    else
    {
     // Reached only when the user has no CATALOGERPREFERENCES node. Tenant preferences are used
     // when that XML is non-empty; otherwise every setting gets its default in the else branch.
     if (!string.IsNullOrEmpty(TenantCatalogingPreferencesXML))
     {
      System.Xml.XmlReaderSettings CatalogerSettingsReaderSettings = new System.Xml.XmlReaderSettings();
      CatalogerSettingsReaderSettings.XmlResolver = null;
      // The resolver is cleared and DTDs are ignored, so loading the tenant XML does not fetch
      // external content and does not fail on a DOCTYPE.
      CatalogerSettingsReaderSettings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
      // XPathDocument reads the whole string up front. A malformed tenant document throws here and
      // goes to the catch block.
      CatalogerSettingsXPathDocument = new System.Xml.XPath.XPathDocument(System.Xml.XmlReader.Create(new System.IO.StringReader(TenantCatalogingPreferencesXML), CatalogerSettingsReaderSettings));
      CatalogerSettingsXPathNavigator = CatalogerSettingsXPathDocument.CreateNavigator();
      
      if (CatalogerSettingsXPathNavigator != null)
      {
       // One navigator variable is reused for each lookup through assignment in the condition. The
       // paths are relative to the document root, so the root element must be
       // CATALOGINGPREFERENCES.
       if ((UserPrefXPathNavigator = CatalogerSettingsXPathNavigator.SelectSingleNode("CATALOGINGPREFERENCES/PREVIEWHEIGHT")) != null)
       {
        // Unlike the user branch, this branch checks for an empty value. An element that is
        // missing and an element that is empty both give the default, and only non-empty,
        // non-numeric text throws.
        if (!string.IsNullOrEmpty(UserPrefXPathNavigator.Value))
         CatalogerContextObj.UserPreferencesObj.PreviewHeight = Convert.ToInt32(UserPrefXPathNavigator.Value);
        else
         CatalogerContextObj.UserPreferencesObj.PreviewHeight = MAX_HT_ATTRIBUTE;
       }
       else
        CatalogerContextObj.UserPreferencesObj.PreviewHeight = MAX_HT_ATTRIBUTE;
       
       if ((UserPrefXPathNavigator = CatalogerSettingsXPathNavigator.SelectSingleNode("CATALOGINGPREFERENCES/PREVIEWWIDTH")) != null)
       {
        if (!string.IsNullOrEmpty(UserPrefXPathNavigator.Value))
         CatalogerContextObj.UserPreferencesObj.PreviewWidth = Convert.ToInt32(UserPrefXPathNavigator.Value);
        else
         CatalogerContextObj.UserPreferencesObj.PreviewWidth = MAX_WT_ATTRIBUTE;
       }
       else
        CatalogerContextObj.UserPreferencesObj.PreviewWidth = MAX_WT_ATTRIBUTE;
       
       // Same three-way choice as for height: a parsed value, the default 24 when the element is
       // empty, or 24 when it is missing.
       if ((UserPrefXPathNavigator = CatalogerSettingsXPathNavigator.SelectSingleNode("CATALOGINGPREFERENCES/PREVIEWDEPTH")) != null)
       {
        if (!string.IsNullOrEmpty(UserPrefXPathNavigator.Value))
         CatalogerContextObj.UserPreferencesObj.PreviewDepth = Convert.ToInt32(UserPrefXPathNavigator.Value);
        else
         CatalogerContextObj.UserPreferencesObj.PreviewDepth = 24;
       }
       else
        CatalogerContextObj.UserPreferencesObj.PreviewDepth = 24;
       
       if ((UserPrefXPathNavigator = CatalogerSettingsXPathNavigator.SelectSingleNode("CATALOGINGPREFERENCES/PREVIEWDPI")) != null)
       {
        if (!string.IsNullOrEmpty(UserPrefXPathNavigator.Value))
         CatalogerContextObj.UserPreferencesObj.PreviewDPI = Convert.ToInt32(UserPrefXPathNavigator.Value);
        else
         CatalogerContextObj.UserPreferencesObj.PreviewDPI = 72;
       }
       else
        CatalogerContextObj.UserPreferencesObj.PreviewDPI = 72;

       if ((UserPrefXPathNavigator = CatalogerSettingsXPathNavigator.SelectSingleNode("CATALOGINGPREFERENCES/THUMBNAILHEIGHT")) != null)
       {
        if (!string.IsNullOrEmpty(UserPrefXPathNavigator.Value))
         CatalogerContextObj.UserPreferencesObj.ThumbnailHeight = Convert.ToInt32(UserPrefXPathNavigator.Value);
        else
         CatalogerContextObj.UserPreferencesObj.ThumbnailHeight = 125;
       }
       else
        CatalogerContextObj.UserPreferencesObj.ThumbnailHeight = 125;
       
       if ((UserPrefXPathNavigator = CatalogerSettingsXPathNavigator.SelectSingleNode("CATALOGINGPREFERENCES/THUMBNAILWIDTH")) != null)
       {
        if (!string.IsNullOrEmpty(UserPrefXPathNavigator.Value))
         CatalogerContextObj.UserPreferencesObj.ThumbnailWidth = Convert.ToInt32(UserPrefXPathNavigator.Value);
        else
         CatalogerContextObj.UserPreferencesObj.ThumbnailWidth = 125;
       }
       else
        CatalogerContextObj.UserPreferencesObj.ThumbnailWidth = 125;
       
       if ((UserPrefXPathNavigator = CatalogerSettingsXPathNavigator.SelectSingleNode("CATALOGINGPREFERENCES/THUMBNAILDEPTH")) != null)
       {
        if (!string.IsNullOrEmpty(UserPrefXPathNavigator.Value))
         CatalogerContextObj.UserPreferencesObj.ThumbnailDepth = Convert.ToInt32(UserPrefXPathNavigator.Value);
        else
         CatalogerContextObj.UserPreferencesObj.ThumbnailDepth = 24;
       }
       else
        CatalogerContextObj.UserPreferencesObj.ThumbnailDepth = 24;
       
       if ((UserPrefXPathNavigator = CatalogerSettingsXPathNavigator.SelectSingleNode("CATALOGINGPREFERENCES/THUMBNAILQUALITY")) != null)
       {
        if (!string.IsNullOrEmpty(UserPrefXPathNavigator.Value))
         CatalogerContextObj.UserPreferencesObj.ThumbnailQuality = Convert.ToInt32(UserPrefXPathNavigator.Value);
        else
         CatalogerContextObj.UserPreferencesObj.ThumbnailQuality = 75;
       }
       else
        CatalogerContextObj.UserPreferencesObj.ThumbnailQuality = 75;
       
       if ((UserPrefXPathNavigator = CatalogerSettingsXPathNavigator.SelectSingleNode("CATALOGINGPREFERENCES/THUMBNAILDPI")) != null)
       {
        if (!string.IsNullOrEmpty(UserPrefXPathNavigator.Value))
         CatalogerContextObj.UserPreferencesObj.ThumbnailDPI = Convert.ToInt32(UserPrefXPathNavigator.Value);
        else
         CatalogerContextObj.UserPreferencesObj.ThumbnailDPI = 72;
       }
       else
        CatalogerContextObj.UserPreferencesObj.ThumbnailDPI = 72;
      }
     }
     else
     {
      // With neither user nor tenant preferences, every setting gets the same default that the
      // per-element branches use.
      CatalogerContextObj.UserPreferencesObj.PreviewHeight = MAX_HT_ATTRIBUTE;
      CatalogerContextObj.UserPreferencesObj.PreviewWidth = MAX_WT_ATTRIBUTE;
      CatalogerContextObj.UserPreferencesObj.PreviewDepth = 24;
      CatalogerContextObj.UserPreferencesObj.PreviewDPI = 72;
      CatalogerContextObj.UserPreferencesObj.ThumbnailHeight = 125;
      CatalogerContextObj.UserPreferencesObj.ThumbnailWidth = 125;
      CatalogerContextObj.UserPreferencesObj.ThumbnailDepth = 24;
      CatalogerContextObj.UserPreferencesObj.ThumbnailDPI = 72;
      CatalogerContextObj.UserPreferencesObj.ThumbnailQuality = 75;
     }
    }
   }
   else
   {
    // Reached when the service returned a non-null _Result or an empty XMLError. _Result is passed
    // to LogError as detail, and nothing in the preference object is changed.
    _strbErrorDescription.Append("Getting user preferences failed.");
    
    this.LogError("CATALOGJOBPROCESSOR_JOBHANDLER_USERPREFERENCESREADFAILED", _strbErrorDescription.ToString(), _Result, null, JobHandler.ErrorType.ERROR);

    Result = false;
    return Result;
   }

   // Set only after one of the three preference sources has been applied without an exception.
   Result = true;
  }
  catch (Exception Ex)
  {
   // strdict_AdditionalInfo is a handler-level dictionary that other methods also fill. It is
   // cleared first so that keys left over from an earlier error are not logged with this one.
   strdict_AdditionalInfo.Clear();
   strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", Ex.Message);
   _strbErrorDescription.AppendFormat("Exception thrown in GetUserPreferences : Message : {0}", Ex.Message);
   
   this.LogError("CATALOGJOBPROCESSOR_JOBHANDLER_GETUSERPREFERENCESFAILED", _strbErrorDescription.ToString(), null, strdict_AdditionalInfo, JobHandler.ErrorType.EXCEPTION);
   
   // Besides the structured LogError entry, the exception message and a stack trace with file and
   // line information are written through WriteLogToNTFS.
   Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.WriteLogToNTFS(Ex.Message, new System.Diagnostics.StackTrace(true));

   Result = false;
  }
  
  return Result;
 }


        
 /// <summary>
 /// Copies the preferences that GetUserPreferences wrote into the thread's preview and thumbnail
 /// attribute objects. Depth, DPI and quality are copied without checks. Each dimension is copied
 /// only if it is greater than 0 and no larger than its maximum; otherwise the thread context keeps
 /// whatever value it already had.
 /// </summary>
 private bool FillUserPreferences(JobHandler.ThreadContext ThreadContextObj, Welbeza.Services.WindowsService.CatalogerHelper.CatalogerContext CatalogerContextObj)
 {
  try
  {
   ThreadContextObj.PreviewAttrObj.PreviewDepth = CatalogerContextObj.UserPreferencesObj.PreviewDepth;
   ThreadContextObj.PreviewAttrObj.PreviewDPI = CatalogerContextObj.UserPreferencesObj.PreviewDPI;
   ThreadContextObj.ThumbnailAttrObj.ThumbnailDepth = CatalogerContextObj.UserPreferencesObj.ThumbnailDepth;
   ThreadContextObj.ThumbnailAttrObj.ThumbnailQuality = CatalogerContextObj.UserPreferencesObj.ThumbnailQuality;
   ThreadContextObj.ThumbnailAttrObj.ThumbnailDPI = CatalogerContextObj.UserPreferencesObj.ThumbnailDPI;
   
   // Example: a PreviewHeight of 0 or a negative value is skipped, and so is a PreviewHeight above
   // MAX_HT_ATTRIBUTE. Any value from 1 up to MAX_HT_ATTRIBUTE replaces the thread's
   // PreviewHeight.
   if (CatalogerContextObj.UserPreferencesObj.PreviewHeight > 0 && CatalogerContextObj.UserPreferencesObj.PreviewHeight <= MAX_HT_ATTRIBUTE)
   {
    ThreadContextObj.PreviewAttrObj.PreviewHeight = CatalogerContextObj.UserPreferencesObj.PreviewHeight;
   }
   
   if (CatalogerContextObj.UserPreferencesObj.PreviewWidth > 0 && CatalogerContextObj.UserPreferencesObj.PreviewWidth <= MAX_WT_ATTRIBUTE)
   {
    ThreadContextObj.PreviewAttrObj.PreviewWidth = CatalogerContextObj.UserPreferencesObj.PreviewWidth;
   }
   
   // Thumbnail dimensions are checked against the same MAX_HT_ATTRIBUTE and MAX_WT_ATTRIBUTE
   // limits as the preview dimensions.
   if (CatalogerContextObj.UserPreferencesObj.ThumbnailHeight > 0 && CatalogerContextObj.UserPreferencesObj.ThumbnailHeight <= MAX_HT_ATTRIBUTE)
   {
    ThreadContextObj.ThumbnailAttrObj.ThumbnailHeight = CatalogerContextObj.UserPreferencesObj.ThumbnailHeight;
   }
   
   if (CatalogerContextObj.UserPreferencesObj.ThumbnailWidth > 0 && CatalogerContextObj.UserPreferencesObj.ThumbnailWidth <= MAX_WT_ATTRIBUTE)
   {
    ThreadContextObj.ThumbnailAttrObj.ThumbnailWidth = CatalogerContextObj.UserPreferencesObj.ThumbnailWidth;
   }

   return true;
  }
  catch (Exception Ex)
  {
   // Unlike the other methods here, this one only writes the NTFS log on an exception and does not
   // call LogError.
   Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.WriteLogToNTFS(Ex.Message, new System.Diagnostics.StackTrace(true));
   return false;
  }
 }


        
 /// <summary>
 /// Builds the preview file name and path, records them on PreviewAttrObj, and runs the configured
 /// preview generator through either the native processor or the managed wrapper. When no
 /// PreviewGenerator is set it does nothing and returns true. It returns false when the native
 /// processor reports a non-zero ReturnValue or when anything throws.
 /// </summary>
 private bool GenerateAssetPreview(JobHandler.ThreadContext ThreadContextObj)
 {
  string PreviewFormat = null;
  System.Text.StringBuilder _strbPreviewFileName = null;
  System.Text.StringBuilder _strbPreviewFilePath = null;
  string _strSourceFile = null;
  string _strDestFile = null;
  string _strutputFile = null;
  MEDIAPROCESSORWRAPPERLib.InvokeMediaProcessorClass clsInvokeMediaProcessorObj = null;

  System.Text.StringBuilder _strbErrorDescription = null;
  string _strExtraInformation = null;

  Welbeza.Services.MediaProcessor.ManagedMediaProcessorWrapper.MediaProcessorWrapper ManagedMediaProcessorObj = null;

  try
  {
   // Created before the generator check so that the catch block always has a builder to append to.
   _strbErrorDescription = new System.Text.StringBuilder();
   
   // Generate preview using Media Processor 
   if (ThreadContextObj.PreviewAttrObj.PreviewGenerator != null && ThreadContextObj.PreviewAttrObj.PreviewGenerator.Length > 0)
   {
    _strbPreviewFileName = new System.Text.StringBuilder();
    _strbPreviewFilePath = new System.Text.StringBuilder();
    _strbErrorDescription = new System.Text.StringBuilder();

    // If FormatDetails has no PREVIEWFORMATID node, SelectSingleNode returns null and reading
    // InnerText throws, which leads to the catch block and a false return. PreviewFormat is filled
    // through the ref argument.
    GetPreviewFormatFromID(ThreadContextObj.FormatDetails.SelectSingleNode("PREVIEWFORMATID").InnerText, ref PreviewFormat);

    // The format is appended after the full original name rather than replacing its extension. For
    // example, OriginalFileName "scan.tif" with a format of "PNG" gives "scan.tif.PNG", stored at
    // <JobPath>\Previews\scan.tif.PNG.
    _strbPreviewFileName.AppendFormat("{0}.{1}", ThreadContextObj.OriginalAttrObj.OriginalFileName, PreviewFormat);

    _strbPreviewFilePath.AppendFormat(@"{0}\Previews\{1}", this.JobPath, _strbPreviewFileName.ToString());

    ThreadContextObj.PreviewAttrObj.PreviewFileName = _strbPreviewFileName.ToString();
    ThreadContextObj.PreviewAttrObj.PreviewFilePath = _strbPreviewFilePath.ToString();
    ThreadContextObj.PreviewAttrObj.PreviewFileFormat = PreviewFormat.ToString();

    _strSourceFile = ThreadContextObj.OriginalAttrObj.OriginalFilePath;
    // The Previews path is only a starting value. GetDestinationFileName receives both destination
    // and output by ref and may change either before the processor uses them.
    _strutputFile = _strbPreviewFilePath.ToString();
    GetDestinationFileName(ThreadContextObj, PreviewFormat, RenditionType.ORIGINAL, ThreadContextObj.PreviewAttrObj.PreviewGenerator, ref _strDestFile, ref _strutputFile);

    // The extra information is built for both paths, but only the managed wrapper call below
    // receives it.
    _strExtraInformation = GenerateExtraInformationForMediaProcessor(ThreadContextObj, RenditionType.ORIGINAL, ThreadContextObj.PreviewAttrObj.PreviewGenerator);

    if (!ThreadContextObj.PreviewAttrObj.ManagedGenerator)
    {
     // Use native Media Processor
     clsInvokeMediaProcessorObj = new MEDIAPROCESSORWRAPPERLib.InvokeMediaProcessorClass();
     // For BinHex originals the temporary original file path goes in the second argument; for
     // other originals that argument is null. The last argument is always the original file path.
     if (ThreadContextObj.IsBinHex)
     {
      clsInvokeMediaProcessorObj.SetFileAttributes(_strDestFile, ThreadContextObj.OriginalAttrObj.TempOrgFilePath, _strutputFile, PreviewFormat.ToString(), null, ThreadContextObj.PreviewAttrObj.PreviewHeight, ThreadContextObj.PreviewAttrObj.PreviewWidth, ThreadContextObj.PreviewAttrObj.PreviewDepth, ThreadContextObj.PreviewAttrObj.PreviewDPI, 0, _strSourceFile);
     }
     else
     {
      clsInvokeMediaProcessorObj.SetFileAttributes(_strDestFile, null, _strutputFile, PreviewFormat.ToString(), null, ThreadContextObj.PreviewAttrObj.PreviewHeight, ThreadContextObj.PreviewAttrObj.PreviewWidth, ThreadContextObj.PreviewAttrObj.PreviewDepth, ThreadContextObj.PreviewAttrObj.PreviewDPI, 0, _strSourceFile);
     }
     
     clsInvokeMediaProcessorObj.GeneratorName = ThreadContextObj.PreviewAttrObj.PreviewGenerator;
     clsInvokeMediaProcessorObj.ThreadTimeout = this.ThreadTimeOut;
     
     // The native call completes before ReturnValue is read. That is why its result can be checked
     // right after it returns.
     clsInvokeMediaProcessorObj.GeneratePreviewFile();
     
     // On success, the dimensions and format values in PreviewAttrObj are replaced by what the
     // processor actually produced, so later steps see the real output size rather than the
     // requested size.
     if (clsInvokeMediaProcessorObj.ReturnValue == 0)
     {
      ThreadContextObj.PreviewAttrObj.PreviewHeight = clsInvokeMediaProcessorObj.Height;
      ThreadContextObj.PreviewAttrObj.PreviewWidth = clsInvokeMediaProcessorObj.Width;
      ThreadContextObj.PreviewAttrObj.PreviewDepth = clsInvokeMediaProcessorObj.Depth;
      ThreadContextObj.PreviewAttrObj.PreviewDPI = clsInvokeMediaProcessorObj.DPI;
     }
     else
     {
      strdict_AdditionalInfo.Clear();
      strdict_AdditionalInfo.Add("DIGITALASSETNAME",ThreadContextObj.ParentDigitalAssetName);
      strdict_AdditionalInfo.Add("MESSAGE",clsInvokeMediaProcessorObj.ErrorMessage);
      _strbErrorDescription.AppendFormat("Preview generation failed for {0} : Message : {1}", ThreadContextObj.ParentDigitalAssetName, clsInvokeMediaProcessorObj.ErrorMessage);

      // Only error messages that contain one of these three markers are passed to LogError as the
      // detail argument. For any other message the detail is null, although the message still
      // appears in the description and in the MESSAGE entry.
      if (!String.IsNullOrEmpty(clsInvokeMediaProcessorObj.ErrorMessage) && (clsInvokeMediaProcessorObj.ErrorMessage.Contains("IMAGEMAGIC_NOT_INSTALLED") || clsInvokeMediaProcessorObj.ErrorMessage.Contains("GHOSTSCRIPT_NOT_INSTALLED") || clsInvokeMediaProcessorObj.ErrorMessage.Contains("OFFICEADDINS_NOT_INSTALLED")))
      {
       this.LogError("CATALOGJOBPROCESSOR_JOBHANDLER_PREVIEWGENERATIONFAILED", _strbErrorDescription.ToString(), clsInvokeMediaProcessorObj.ErrorMessage, strdict_AdditionalInfo, JobHandler.ErrorType.ERROR);
      }
      else
      {
       this.LogError("CATALOGJOBPROCESSOR_JOBHANDLER_PREVIEWGENERATIONFAILED", _strbErrorDescription.ToString(), null, strdict_AdditionalInfo, JobHandler.ErrorType.ERROR);
      }

      return false;
     }
    }
	else
    {
     // Use Managed Media Processor wrapper
     ManagedMediaProcessorObj = new Welbeza.Services.MediaProcessor.ManagedMediaProcessorWrapper.MediaProcessorWrapper(SessionID, UserID, TenantName, Language);
     // Same BinHex choice as the native path. This call also passes the session identity, the
     // extra information and the thread's MediaProcessor.
     if (ThreadContextObj.IsBinHex)
     {
      ManagedMediaProcessorObj.SetFileAttributes(_strDestFile, ThreadContextObj.OriginalAttrObj.TempOrgFilePath, _strutputFile, PreviewFormat.ToString(), null, ThreadContextObj.PreviewAttrObj.PreviewHeight, ThreadContextObj.PreviewAttrObj.PreviewWidth, ThreadContextObj.PreviewAttrObj.PreviewDepth, ThreadContextObj.PreviewAttrObj.PreviewDPI, 0, _strSourceFile, _strExtraInformation, ThreadContextObj.MediaProcessor);
     }
     else
     {
      ManagedMediaProcessorObj.SetFileAttributes(_strDestFile, null, _strutputFile, PreviewFormat.ToString(), null, ThreadContextObj.PreviewAttrObj.PreviewHeight, ThreadContextObj.PreviewAttrObj.PreviewWidth, ThreadContextObj.PreviewAttrObj.PreviewDepth, ThreadContextObj.PreviewAttrObj.PreviewDPI, 0, _strSourceFile, _strExtraInformation, ThreadContextObj.MediaProcessor);
     }

     ManagedMediaProcessorObj.GeneratorName = ThreadContextObj.PreviewAttrObj.PreviewGenerator;
     ManagedMediaProcessorObj.ThreadTimeout = this.ThreadTimeOut;
     // The asset node in the handler's own CatalogerContextObj field is marked with
     // GeneratePrvRequestSent=True before the request is issued.
     Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.SetProcessingStatusInAssetInfo(ref this.CatalogerContextObj, "GeneratePrvRequestSent", "True", this.CatalogerContextObj.AssetInformationObj.AssetNode);

     // No result is read back on this path. The method returns true once the call returns without
     // throwing, and PreviewAttrObj keeps the requested dimensions.
     ManagedMediaProcessorObj.GeneratePreviewFile();
    }
   }
   return true;
  }
  catch (Exception Ex)
  {
   // Clearing the shared dictionary first keeps entries added by the failure branch above, or by
   // other methods, out of this log entry.
   strdict_AdditionalInfo.Clear();
   strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", Ex.Message);
   _strbErrorDescription.AppendFormat("Exception thrown in GenerateAssetPreview : Message : {0}", Ex.Message);

   this.LogError("CATALOGJOBPROCESSOR_JOBHANDLER_GENERATEASSETPREVIEWFAILED", _strbErrorDescription.ToString(), null, strdict_AdditionalInfo, JobHandler.ErrorType.EXCEPTION);

   Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.WriteLogToNTFS(Ex.Message, new System.Diagnostics.StackTrace(true));
   return false;
  }
 }


        
 /// <summary>
 /// Builds a JPEG thumbnail path under the job's Thumbnails folder and runs the configured
 /// thumbnail generator through either the native processor or the managed wrapper. The source is
 /// either the preview or the original, as chosen below. When no ThumbnailGenerator is set the
 /// method does nothing and returns true. It returns false when the native processor fails or when
 /// anything throws.
 /// </summary>
 private bool GenerateAssetThumbnail(JobHandler.ThreadContext ThreadContextObj)
 {
  string ThumbnailFormat = null;
  System.Text.StringBuilder _strbThumbnailFileName = null;
  System.Text.StringBuilder _strbThumbnailFilePath = null;
  string _strSourceFile = null;
  string _strDestFile = null;
  string _strutputFile = null;
  MEDIAPROCESSORWRAPPERLib.InvokeMediaProcessorClass clsInvokeMediaProcessorObj = null;

  System.Text.StringBuilder _strbErrorDescription = null;
  string _strTempSourceFile = null;
  string _strExtraInformation = null;

  Welbeza.Services.MediaProcessor.ManagedMediaProcessorWrapper.MediaProcessorWrapper ManagedMediaProcessorObj = null;

  try
  {
   _strbErrorDescription = new System.Text.StringBuilder();

   // Generate thumbnail using Media Processor 
   if (ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator != null && ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator.Length > 0)
   {
    _strbThumbnailFileName = new System.Text.StringBuilder();
    _strbThumbnailFilePath = new System.Text.StringBuilder();
    _strbErrorDescription = new System.Text.StringBuilder();
    // We need only JPG thumbnails hence format is hard coded
    ThumbnailFormat = "JPEG";

    // Example: OriginalFileName "scan.tif" gives "scan.tif.JPEG" and the path
    // <JobPath>\Thumbnails\scan.tif.JPEG, whatever format the preview used.
    _strbThumbnailFileName.AppendFormat("{0}.{1}", ThreadContextObj.OriginalAttrObj.OriginalFileName, ThumbnailFormat);
    _strbThumbnailFilePath.AppendFormat(@"{0}\Thumbnails\{1}", this.JobPath, _strbThumbnailFileName.ToString());

    ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName = _strbThumbnailFileName.ToString();
    ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath = _strbThumbnailFilePath.ToString();
    ThreadContextObj.ThumbnailAttrObj.ThumbnailFileFormat = ThumbnailFormat.ToString();

    // The thumbnail is made from the preview only when a preview exists and GenThumbFromPreview is
    // set. In that case it reads the PreviewFilePath that GenerateAssetPreview stored; otherwise
    // it uses the original file.
    if (ThreadContextObj.PreviewExists && ThreadContextObj.GenThumbFromPreview) 
    {
     // The temporary source path is set only for BinHex sources. Otherwise _strTempSourceFile
     // stays null, and the processor calls below receive null as that argument.
     if (ThreadContextObj.IsPrvBinHex)
     {
      _strTempSourceFile = ThreadContextObj.PreviewAttrObj.TempPrvFilePath;
     }
     _strutputFile = _strbThumbnailFilePath.ToString();
     GetDestinationFileName(ThreadContextObj, ThumbnailFormat, RenditionType.PREVIEW, ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator, ref _strDestFile, ref _strutputFile);
     _strSourceFile = ThreadContextObj.PreviewAttrObj.PreviewFilePath;
     // This sets a handler-level flag, not a thread-context flag. It is set only on this path, and
     // this method never resets it.
     Is_GenerateThb_From_Preview_Call = true;
     _strExtraInformation = GenerateExtraInformationForMediaProcessor(ThreadContextObj, RenditionType.PREVIEW, ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator);
    }
    else
    {
     if (ThreadContextObj.IsBinHex)
     {
      _strTempSourceFile = ThreadContextObj.OriginalAttrObj.TempOrgFilePath;
     }
     _strutputFile = _strbThumbnailFilePath.ToString();
     // Same steps as the preview branch, except that the rendition type is ORIGINAL and the
     // original file path is used as the source.
     GetDestinationFileName(ThreadContextObj, ThumbnailFormat, RenditionType.ORIGINAL, ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator, ref _strDestFile, ref _strutputFile);
     _strSourceFile = ThreadContextObj.OriginalAttrObj.OriginalFilePath;
     _strExtraInformation = GenerateExtraInformationForMediaProcessor(ThreadContextObj, RenditionType.ORIGINAL, ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator);
    }

    if (!ThreadContextObj.ThumbnailAttrObj.ManagedGenerator)
    {
     // Use native Media Processor
     clsInvokeMediaProcessorObj = new MEDIAPROCESSORWRAPPERLib.InvokeMediaProcessorClass();
     // Unlike the preview call, this passes "THUMBNAIL" as the fifth argument and the configured
     // quality in place of 0. The temporary source argument is the one chosen above.
     clsInvokeMediaProcessorObj.SetFileAttributes(_strDestFile, _strTempSourceFile, _strutputFile, ThumbnailFormat.ToString(), "THUMBNAIL", ThreadContextObj.ThumbnailAttrObj.ThumbnailHeight, ThreadContextObj.ThumbnailAttrObj.ThumbnailWidth, ThreadContextObj.ThumbnailAttrObj.ThumbnailDepth, ThreadContextObj.ThumbnailAttrObj.ThumbnailDPI, ThreadContextObj.ThumbnailAttrObj.ThumbnailQuality, _strSourceFile);

     clsInvokeMediaProcessorObj.GeneratorName = ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator;
     clsInvokeMediaProcessorObj.ThreadTimeout = this.ThreadTimeOut;
     
     clsInvokeMediaProcessorObj.GenerateThumbnailFile();
     
     // On success the requested size is replaced by what the processor actually produced; a
     // non-zero ReturnValue is logged and the method returns false.
     if (clsInvokeMediaProcessorObj.ReturnValue == 0)
     {
      ThreadContextObj.ThumbnailAttrObj.ThumbnailHeight = clsInvokeMediaProcessorObj.Height;
      ThreadContextObj.ThumbnailAttrObj.ThumbnailWidth = clsInvokeMediaProcessorObj.Width;
      ThreadContextObj.ThumbnailAttrObj.ThumbnailDepth = clsInvokeMediaProcessorObj.Depth;
      ThreadContextObj.ThumbnailAttrObj.ThumbnailDPI = clsInvokeMediaProcessorObj.DPI;
     }
     else
     {
      strdict_AdditionalInfo.Clear();
      strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.ParentDigitalAssetName);
      strdict_AdditionalInfo.Add("MESSAGE", clsInvokeMediaProcessorObj.ErrorMessage);
      _strbErrorDescription.AppendFormat("Thumbnail generation failed for {0} : Message : {1}", ThreadContextObj.ParentDigitalAssetName, clsInvokeMediaProcessorObj.ErrorMessage);

      this.LogError("CATALOGJOBPROCESSOR_JOBHANDLER_THUMBNAILGENERATIONFAILED", _strbErrorDescription.ToString(), null, strdict_AdditionalInfo, JobHandler.ErrorType.ERROR);

      return false;
     }
    }
    else
    {
     // Use Managed Media Processor wrapper
     ManagedMediaProcessorObj = new Welbeza.Services.MediaProcessor.ManagedMediaProcessorWrapper.MediaProcessorWrapper(SessionID, UserID, TenantName, Language);

     // The managed thumbnail request uses the same source choice as the native path and adds the
     // extra information.
     ManagedMediaProcessorObj.SetFileAttributes(_strDestFile, _strTempSourceFile, _strutputFile, ThumbnailFormat.ToString(), "THUMBNAIL", ThreadContextObj.ThumbnailAttrObj.ThumbnailHeight, ThreadContextObj.ThumbnailAttrObj.ThumbnailWidth, ThreadContextObj.ThumbnailAttrObj.ThumbnailDepth, ThreadContextObj.ThumbnailAttrObj.ThumbnailDPI, ThreadContextObj.ThumbnailAttrObj.ThumbnailQuality, _strSourceFile, _strExtraInformation);
     ManagedMediaProcessorObj.GeneratorName = ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator;
     ManagedMediaProcessorObj.ThreadTimeout = this.ThreadTimeOut;
     // The asset node is marked with GenerateThbRequestSent=True before the request goes out. As
     // with the preview, no result is read back, and the method returns true unless the call
     // throws.
     Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.SetProcessingStatusInAssetInfo(ref this.CatalogerContextObj, "GenerateThbRequestSent", "True", this.CatalogerContextObj.AssetInformationObj.AssetNode);

     ManagedMediaProcessorObj.GenerateThumbnailFile();
    }
   }
   return true;
  }
  catch (Exception Ex)
  {
   // The catch block follows the same logging pattern as the preview method: it clears the shared
   // dictionary, calls LogError with an EXCEPTION type, and writes the NTFS log with a stack
   // trace.
   strdict_AdditionalInfo.Clear();
   strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", Ex.Message);
   _strbErrorDescription.AppendFormat("Exception thrown in GenerateAssetThumbnail : Message : {0}", Ex.Message);

   this.LogError("CATALOGJOBPROCESSOR_JOBHANDLER_GENERATEASSETTHUMBNAILFAILED", _strbErrorDescription.ToString(), null, strdict_AdditionalInfo, JobHandler.ErrorType.EXCEPTION);

   Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.WriteLogToNTFS(Ex.Message, new System.Diagnostics.StackTrace(true));
   return false;
  }
 }
#endregion
}
}
